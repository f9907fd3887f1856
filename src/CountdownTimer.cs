/// <summary>
/// Counts down a span of seconds of real time that holds while the game is paused (TimeControl),
/// so bullet time does not stretch it. Not running until Run, or built with a duration.
/// </summary>
public class CountdownTimer
{
	float _start, _duration;
	bool _running;

	public CountdownTimer() { }

	public CountdownTimer(float duration) { Run(duration); }

	protected virtual float Now() { return TimeControl.unpausedRealTime; }

	public void Run(float duration)
	{
		_start = Now();
		_duration = duration;
		_running = true;
	}

	// Stops the timer as if it had run out.
	public void Reset() { _running = false; }

	public bool IsRunning()
	{
		if (_running && Now() - _start >= _duration) _running = false;
		return _running;
	}

	public float TotalTime() { return _duration; }

	public float LeftTime() { return IsRunning() ? _duration - (Now() - _start) : 0f; }

	// From 0 when started to 1 when run out (also 1 when not running).
	public float Progress() { return IsRunning() && _duration > 0f ? (Now() - _start) / _duration : 1f; }
}
