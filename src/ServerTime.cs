using System;

// The game's notion of now. There is no time server here, so the device clock is always known
// (DateTime.MinValue, "not known yet", is never returned).
public static class ServerTime
{
	public static DateTime GetCurrentUTCTime() { return DateTime.UtcNow; }

	public static DateTime GetCurrentLocalTime() { return GetCurrentUTCTime().ToLocalTime(); }
}
