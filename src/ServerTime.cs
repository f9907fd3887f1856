using System;

/// <summary>
/// The game's notion of now. The device clock is always known
/// (DateTime.MinValue, "not known yet", is never returned).
/// </summary>
public static class ServerTime
{
	public static DateTime GetCurrentUTCTime() { return DateTime.UtcNow; }

	public static DateTime GetCurrentLocalTime() { return GetCurrentUTCTime().ToLocalTime(); }
}
