/// <summary>
/// The quality classes of Android devices, from the weakest up.
/// </summary>
public enum AndroidQuality
{
	Low,
	Medium,
	HighNo4Performance,
	HighNoVR,
	High
}
