/*
 * Log and LogError take a message and do nothing with it.
 */
using UnityEngine;

public class GlucnDebug
{
    public static void Log(string messge)
    {
    }

    public static void LogError(string messge)
    {
    }
};
