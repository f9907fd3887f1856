using UnityEngine;

public abstract class FPSMemDataAbstract : MonoBehaviour
{
    /// <summary>
    /// Public entry point; subclasses override only the protected Fill.
    /// </summary>
    public void Collect(FPSMemRecord record)
    {
        Fill(record);
    }

    /// <summary>
    /// Fills information to write about monitored application to record.
    /// </summary>
    /// <param name="record">Record.</param>
    protected abstract void Fill(FPSMemRecord record);
}
