/// <summary>
/// Reports a broken expectation in the log and carries on.
/// </summary>
public static class AssertLogger
{
	public static void Assert(bool condition, string message)
	{
		if (!condition) UnityEngine.Debug.LogError("Assertion failed: " + message);
	}
}
