using System;
using System.Xml.Serialization;

/// <summary>
/// A time window of an override, read from XML: &lt;timing start="2015-06-01T00:00:00" end="2015-06-08T00:00:00"/&gt;.
/// </summary>
public class Timing
{
	[XmlAttribute("start")]
	public DateTime start;
	[XmlAttribute("end")]
	public DateTime end;

	// The window, unless it is over by the given time.
	public TimeRange GetCloseRange(DateTime time)
	{
		return end >= time ? new TimeRange(start, end - start) : null;
	}
}
