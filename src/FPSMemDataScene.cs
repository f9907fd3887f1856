using UnityEngine;

/// <summary>
/// Adds scene information to record.
/// </summary>
public class FPSMemDataScene : FPSMemDataAbstract
{

    protected override void Fill(FPSMemRecord record)
    {
        // The key "scene" must not be added by another component in the same record.
        record.Add("scene", Application.loadedLevelName);
    }
}
