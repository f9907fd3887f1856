using UnityEngine;

/// <summary>
/// The quality class of the device the game runs on, from its memory and processor count.
/// </summary>
public static class AndroidQualitySettings
{
	public static AndroidQuality Quality
	{
		get
		{
			if (SystemInfo.systemMemorySize < 1024) return AndroidQuality.Low;
			if (SystemInfo.processorCount < 2) return AndroidQuality.Medium;
			if (SystemInfo.processorCount < 4) return AndroidQuality.HighNoVR;
			return AndroidQuality.High;
		}
	}
}
