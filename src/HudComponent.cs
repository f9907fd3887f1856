/// <summary>
/// A part of the HUD that follows the player: HudScreen registers the player with each of its parts
/// when the player starts and unregisters it when the player goes.
/// </summary>
public class HudComponent : NUIElement
{
	protected Player _player;

	public void RegisterPlayer(Player player)
	{
		_player = player;
		OnPlayerRegistered();
	}

	public void UnregisterPlayer()
	{
		if (_player == null)
			return;
		OnPlayerUnregistered();
		_player = null;
	}

	protected virtual void OnPlayerRegistered()
	{
	}

	protected virtual void OnPlayerUnregistered()
	{
	}
}
