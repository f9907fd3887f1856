// Stand-in for the UI library's progress bar: a value from 0 to 1 shown by stretching its bar widget along x.
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public UIWidget bar;
    float mValue = 1f;
    float fullWidth = -1f;

    public float progressValue
    {
        get { return mValue; }
        set
        {
            mValue = Mathf.Clamp01(value);
            if (bar == null) return;
            Vector3 s = bar.cachedTransform.localScale;
            if (fullWidth < 0f) fullWidth = s.x;
            bar.cachedTransform.localScale = new Vector3(fullWidth * mValue, s.y, s.z);
        }
    }
}
