/*
 * Animates the button's arrow sprites as a bright blob sweeping left to right: the blob crosses
 * animBlobDistance over animDuration, then pauses for animDelay, a pause skipped while pressed.
 * Each arrow's alpha falls off with its distance from the blob, and a disabled button dims the
 * label to 0.3 and the arrows to a third.
 */
using UnityEngine;

public class MissionArrowsButton : UIBaseButton
{
    public UILabel textLabel;
    UISprite[] _arrows;

    public float animDelay = 0;
    public float animDuration = 1;
    public float animAlphaFrom = 0.5f;
    public float animAlphaFromPressed = 0.75f;
    public float animAlphaTo = 1f;
    public float animBlobSize = 100;
    public float animBlobDistance = 200;

    protected override void Awake()
    {
        base.Awake();
        this.GetComponent(ref textLabel, "Label");
        _arrows = gameObject.GetComponentsInChildren<UISprite>();
    }

    protected override void OnDisabled(bool disabled)
    {
        textLabel.alpha = disabled ? 0.3f : 1;
        base.OnDisabled(disabled);
    }

    protected override void OnPress(bool isPressed)
    {
        base.OnPress(isPressed);
    }

    private void Update()
    {        
        float t = TimeControl.realTime;
        t = Mathf.Repeat(t, animDuration + (isPressed ? 0 : animDelay));

        // During the pause animX is infinite, so every arrow shows the resting alpha.
        float animX = t < animDuration ? Mathf.Lerp(-animBlobDistance * 0.5f, animBlobDistance * 0.5f, t / animDuration) : float.PositiveInfinity;        

        foreach(UISprite arrow in _arrows)
        {
            float x = arrow.cachedTransform.localPosition.x;
            // Mathf.Lerp clamps its t, so arrows animBlobSize or more away get the resting alpha.
            // An arrow 50 away with size 100 gets Lerp(1, 0.5, 0.5) = 0.75.
            float alpha = Mathf.Abs(x - animX) / animBlobSize;
            arrow.alpha = Mathf.Lerp(animAlphaTo, isPressed ? animAlphaFromPressed : animAlphaFrom, alpha) * (isDisabled ? 0.33f : 1);
        }
    }
}
