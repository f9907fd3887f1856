using System;

/// <summary>
/// A span of time from start, span long; ranges that overlap or touch intersect.
/// </summary>
public class TimeRange
{
	public DateTime start { get; private set; }
	public TimeSpan span { get; private set; }
	DateTime end { get { return start + span; } }

	public TimeRange(DateTime start, TimeSpan span)
	{
		this.start = start;
		this.span = span;
	}

	public bool Intersects(TimeRange other)
	{
		return start <= other.end && other.start <= end;
	}

	// Grows to cover the other range as well.
	public void Expand(TimeRange other)
	{
		DateTime from = other.start < start ? other.start : start;
		DateTime to = other.end > end ? other.end : end;
		start = from;
		span = to - from;
	}
}
