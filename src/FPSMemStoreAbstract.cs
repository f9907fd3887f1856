using UnityEngine;

/// <summary>
/// Classes implementing this type serves for storing the information from log records. To fill with performance monitor data, use FPSMemDataAbstract.
/// </summary>
public abstract class FPSMemStoreAbstract : MonoBehaviour
{
    /// <summary>
    /// Receives the whole batch; each store decides how to emit every record.
    /// </summary>
    public abstract void Store(FPSMemRecord[] records);
}
