using UnityEngine;

/// <summary>
/// The base of the game's behaviours: a log channel named after the part of the game it belongs
/// to (LogTo("Char.Human")) and small helpers.
/// </summary>
public class MonoBehaviourExt : MonoBehaviour
{
	/// <summary>
	/// A behaviour's log channel. Messages name the object they concern and are formatted with
	/// string.Format; debug messages are left out.
	/// </summary>
	public class LogChannel
	{
		public const int LevelDebug = 10, LevelInfo = 20, LevelWarning = 30;

		public readonly string name;

		public LogChannel(string name) { this.name = name; }

		void Write(int messageLevel, Object context, string format, object[] args)
		{
			if (messageLevel < LevelInfo) return;
			string text = "[" + name + "] " + (context != null ? context.name + ": " : "") + string.Format(format, args);
			if (messageLevel >= LevelWarning) UnityEngine.Debug.LogWarning(text, context);
			else UnityEngine.Debug.Log(text, context);
		}

		public void Debug(Object context, string format, params object[] args) { Write(LevelDebug, context, format, args); }
		public void Info(Object context, string format, params object[] args) { Write(LevelInfo, context, format, args); }
		public void Warn(Object context, string format, params object[] args) { Write(LevelWarning, context, format, args); }
	}

	LogChannel _log;

	public LogChannel log { get { return _log ?? (_log = new LogChannel(GetType().Name)); } }

	protected void LogTo(string channel)
	{
		_log = new LogChannel(channel);
	}

	protected static float square(float x)
	{
		return x * x;
	}
}
