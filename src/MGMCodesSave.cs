using System.Collections.Generic;

/// <summary>
/// The promotion codes the player has redeemed, so each one pays out once.
/// </summary>
public class MGMCodesSave : BaseSave<MGMCodesSave, MGMCodesSave.Controller>
{
	public List<string> codes = new List<string>();

	public class Controller : BaseSave<MGMCodesSave, MGMCodesSave.Controller>.BaseController
	{
		public bool HasCode(string code)
		{
			return _save.codes.Contains(code);
		}

		public void AddCode(string code)
		{
			if (HasCode(code)) return;
			_save.codes.Add(code);
			flush = true;
		}
	}
}
