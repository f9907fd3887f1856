using System;

/// <summary>
/// A named log channel shared by a whole class: T's constructor names it (and may set its level)
/// and is run once, on the first message. Levels: Debug 10, Info 20, Warning 30, Error 40;
/// messages below the channel's level are dropped.
/// </summary>
public class LoggerSingleton<T> where T : LoggerSingleton<T>
{
	public const int LevelDebug = 10, LevelInfo = 20, LevelWarning = 30, LevelError = 40;

	static T _instance;
	static string _name = typeof(T).Name;
	static int _level = LevelInfo;

	protected static void SetLoggerName(string name) { _name = name; }

	public static void SetLevel(int level) { _level = level; }

	static void Write(int level, string message)
	{
		if (_instance == null) _instance = (T)Activator.CreateInstance(typeof(T), true);
		if (level < _level) return;
		string text = "[" + _name + "] " + message;
		if (level >= LevelError) UnityEngine.Debug.LogError(text);
		else if (level >= LevelWarning) UnityEngine.Debug.LogWarning(text);
		else UnityEngine.Debug.Log(text);
	}

	public static void Debug(string message) { Write(LevelDebug, message); }
	public static void Info(string message) { Write(LevelInfo, message); }
	public static void Warning(string message) { Write(LevelWarning, message); }
	public static void Error(string message) { Write(LevelError, message); }
}
