/*
 * Adds the current time, frame rate and memory reading from the sibling FPSMemChecker to a record,
 * using the reference that Awake looks up.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(FPSMemChecker))]
public class FPSMemDataBase : FPSMemDataAbstract {

    FPSMemChecker _memChecker; 
	
    protected override void Fill(FPSMemRecord record)
    {
        // Each key can be added only once per record, so a record must be cleared before it is
        // filled again.
        record.Add("timestamp", DateTime.Now);
        record.Add("fps", _memChecker.FPS);
        record.Add("mem", _memChecker.Memory);
    }

    void Awake()
    {
        _memChecker = GetComponent<FPSMemChecker>();
        if (_memChecker == null)
        {
            Debug.LogError("FpsMemDataSimple requires FPSMemChecker component on same GameObject");
        }
    }
}
