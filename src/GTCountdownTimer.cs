/// <summary>
/// A CountdownTimer on game time: it holds while the game is paused and slows with bullet time.
/// </summary>
public class GTCountdownTimer : CountdownTimer
{
	protected override float Now() { return TimeControl.gameTime; }
}
