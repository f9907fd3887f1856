using UnityEngine;

/// <summary>
/// Logs recorded data into console log file (means log data as normal application log)
/// </summary>
public class FPSMemStoreConsole : FPSMemStoreAbstract
{
    public override void Store(FPSMemRecord[] records)
    {
        foreach (FPSMemRecord record in records)
        {
            Log(record);
        }
    }

    void Log(FPSMemRecord record)
    {
        string log = string.Empty;
        foreach (var pair in record.Data())
        {
            log += pair.Key + ": " + pair.Value.ToString() + ", ";
        }
        // Drops the trailing ", " after the last pair: "fps: 60, mem: 12, " becomes "fps: 60, mem:
        // 12".
        Debug.Log(log.Substring(0, log.Length - 2));
    }
}
