using System.IO;

/// <summary>
/// One part of the player's progress, kept as XML in its own file of the persistent data folder. Its
/// nested controller is the only writer and raises flush after a change; the owner then writes it.
/// </summary>
public abstract class BaseSave<TSave, TController>
	where TSave : BaseSave<TSave, TController>, new()
	where TController : BaseSave<TSave, TController>.BaseController, new()
{
	public class BaseController
	{
		protected TSave _save;

		public bool flush { get; set; }

		internal void Attach(TSave save)
		{
			_save = save;
		}

		/// <summary>
		/// Writes the save when a change raised flush, or always when forced.
		/// </summary>
		public void Write(bool force)
		{
			if (!flush && !force) return;
			StorageManager.WriteXml(FileName, _save);
			flush = false;
		}
	}

	static string FileName
	{
		get { return typeof(TSave).Name + ".xml"; }
	}

	public static bool Exists()
	{
		return File.Exists(Path.Combine(StorageManager.PersistentDataPath, FileName));
	}

	/// <summary>
	/// Reads the saved file, or hands the given new save over (flushed, so it is written).
	/// </summary>
	public static TController Load(TSave fresh)
	{
		var controller = new TController();
		if (Exists())
			controller.Attach((TSave)StorageManager.ReadXml(FileName, typeof(TSave)));
		else
		{
			controller.Attach(fresh ?? new TSave());
			controller.flush = true;
		}
		return controller;
	}
}
