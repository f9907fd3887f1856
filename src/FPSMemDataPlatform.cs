using UnityEngine;

/// <summary>
/// Adds application platform information to record.
/// </summary>
public class FPSMemDataPlatform : FPSMemDataAbstract
{

    protected override void Fill(FPSMemRecord record)
    {
        // Stored as a RuntimePlatform enum; stores send its name via ToString.
        record.Add("platform", Application.platform);
    }
}
