using System;

/// <summary>
/// The game's notion of now: the device clock. It never returns DateTime.MinValue, which callers read
/// as "not known yet".
/// </summary>
public static class ServerTime
{
	public static DateTime GetCurrentUTCTime() { return DateTime.UtcNow; }

	public static DateTime GetCurrentLocalTime() { return GetCurrentUTCTime().ToLocalTime(); }
}
