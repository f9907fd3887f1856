/// <summary>
/// Measures the seconds since Start, on game time (the default) or real time.
/// </summary>
public class StopwatchTimer
{
	public enum TimeType { GameTime, RealTime }

	readonly TimeType _type;
	float _start;

	public StopwatchTimer() : this(TimeType.GameTime) { }

	public StopwatchTimer(TimeType type)
	{
		_type = type;
		Start();
	}

	float Now() { return _type == TimeType.RealTime ? TimeControl.realTime : TimeControl.gameTime; }

	public void Start() { _start = Now(); }

	public float time { get { return Now() - _start; } }
}
