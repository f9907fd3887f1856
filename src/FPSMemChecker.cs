using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Measures the frame rate and the managed memory in use. Every interval (seconds of real time)
/// it takes the frames per second over that span and the memory, then collects one record with
/// each data component of its GameObject and hands it to each store component there. Other
/// parts add lines about their own state to debugInfo; with show on, the numbers and those lines
/// are drawn on screen.
/// </summary>
public class FPSMemChecker : MonoBehaviour
{
	public float interval = 5f;
	public bool show;

	public event Func<string> debugInfo;

	public float FPS { get; private set; }
	// Bytes, as GC.GetTotalMemory gives them.
	public long Memory { get; private set; }

	int _frames;
	float _time;

	void Update()
	{
		_frames++;
		_time += Time.unscaledDeltaTime;
		if (_time < interval) return;

		FPS = _frames / _time;
		Memory = GC.GetTotalMemory(false);
		_frames = 0;
		_time = 0f;

		// Without data there is nothing to store (and an empty record would not log).
		FPSMemDataAbstract[] data = GetComponents<FPSMemDataAbstract>();
		if (data.Length == 0) return;

		var record = new FPSMemRecord();
		foreach (FPSMemDataAbstract d in data) d.Collect(record);
		var records = new[] { record };
		foreach (FPSMemStoreAbstract store in GetComponents<FPSMemStoreAbstract>()) store.Store(records);
	}

	void OnGUI()
	{
		if (!show) return;

		var text = new StringBuilder(string.Format("FPS: {0:0.0}, MEM: {1:0.0} MB", FPS, Memory / 1048576f));
		if (debugInfo != null)
		{
			foreach (Func<string> info in debugInfo.GetInvocationList()) text.Append('\n').Append(info());
		}
		GUI.Label(new Rect(10f, 10f, Screen.width - 20f, Screen.height - 20f), text.ToString());
	}
}
