using System;

/// <summary>
/// A named log channel shared by a whole class: T's constructor names it (and may set its level)
/// and is run once, on the first message. Debug messages (level 10) are dropped while the channel's
/// level is higher (Info, 20, by default).
/// </summary>
public class LoggerSingleton<T> where T : LoggerSingleton<T>
{
	const int LevelDebug = 10, LevelInfo = 20;

	static T _instance;
	static string _name = typeof(T).Name;
	static int _level = LevelInfo;

	protected static void SetLoggerName(string name) { _name = name; }

	public static void SetLevel(int level) { _level = level; }

	public static void Debug(string message)
	{
		if (_instance == null) _instance = (T)Activator.CreateInstance(typeof(T), true);
		if (LevelDebug >= _level) UnityEngine.Debug.Log("[" + _name + "] " + message);
	}
}
