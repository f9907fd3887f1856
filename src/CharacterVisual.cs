/*
 * Adds visual effects to a character: a ground shadow built in Awake, timed outline overlays, and
 * a shader dissolve. Outline starts a CountdownTimer that Update checks each frame, hiding the
 * overlays once it stops or the character is no longer alive. The shadow is built only when every
 * shadow anchor is set; with complex shadows, its OcclusionController gets occluders at those
 * anchors, and SetShadowAdaptiveMode forwards to that controller. Dissolve swaps the shader on
 * child renderers and gives it a time window in level time.
 */
using UnityEngine;

public class CharacterVisual : CharacterComponent {

    GameObject _shadow;
    OcclusionController _shadowOcclusionController;

    CountdownTimer _outlineTimer;

    protected override void Awake() {
        base.Awake();

        LogTo("Character.Outline");

        CreateShadow(gameObject);
    }

    protected override void Start() {
        
    }

    protected override void Update() {

        if (_outlineTimer != null) {
            if (!_outlineTimer.IsRunning() || _character.IsNotAlive()) {
                Singleton.visual.HideOverlays(gameObject);
                _outlineTimer = null;
            }
        }

        base.Update();
    }

    void CreateShadow(GameObject biped) {

        // With no anchors, or any anchor null, no shadow is made and _shadow stays null;
        // _shadowOcclusionController also stays null, so SetShadowAdaptiveMode does nothing.
        if (_character.shadowAnchors.Length == 0) {
            return;
        }

        for (int i = 0; i < _character.shadowAnchors.Length; i++) {
            if (_character.shadowAnchors[i] == null) {
                return;
            }
        }

        float scale, innerRadius, outerRadius;
        // Chicken gets a shadow twice the size with larger occluder radii than other characters.
        if (_character is Chicken) {
            scale = 2f;
            innerRadius = 1.55f;
            outerRadius = 0.66f;
        }
        else {
            scale = 1f;
            innerRadius = 0.45f;
            outerRadius = 0.2f;
        }

        // Quality settings pick the prefab; a missing prefab leaves the character without a
        // shadow.
        GameObject template = (Singleton.quality.ComplexShadows ? Resources.Load("Shadow") : Resources.Load("SimpleShadow")) as GameObject;
        if (template) {

            _shadow = Instantiate(template) as GameObject;

            _shadow.transform.position = biped.transform.position;
            // Placed 0.05 units above the character's origin.
            _shadow.transform.position += Vector3.up * 0.05f;

            _shadow.transform.eulerAngles = biped.transform.eulerAngles;
            // Copies the character's rotation, tips it -90 degrees about its own right axis, then
            // parents it so it follows the character; the scale multiplier is applied after
            // parenting.
            _shadow.transform.Rotate(_shadow.transform.right, -90, Space.World);
            _shadow.transform.parent = biped.transform;
            _shadow.transform.localScale *= scale;

            if (Singleton.quality.ComplexShadows) {
                _shadowOcclusionController = _shadow.GetComponent<OcclusionController>();
                // Uses up to the first three anchors; the first gets the inner radius.
                for (int i = 0; i < Mathf.Min(3, _character.shadowAnchors.Length); i++) {
                    _shadowOcclusionController.AddOccluder(_character.shadowAnchors[i].transform, i == 0 ? innerRadius : outerRadius);
                }
            }
        }
    }

    public void Outline(float duration, Color color, bool zAlways) {

        // Any earlier outline is hidden first, so a repeat call restarts it with the new color and
        // duration.
        if (_outlineTimer != null) {
            Singleton.visual.HideOverlays(gameObject);
        }

        Singleton.visual.ShowOutline(gameObject, color, zAlways);

        _outlineTimer = new CountdownTimer(duration);
    }

    public void Dissolve<R>(float disappearanceTime, float disappearanceDelay, Color color) where R : Renderer {

        foreach (var r in GetComponentsInChildren<R>()) {

            // Renderers already using this shadow shader keep it.
            if (r.material.shader.name != "CKZ2/Shadow AO (Modulate)") {

                r.material.shader = Singleton.visual.characterDissolveShader;
                r.material.SetTexture("_Noise", Singleton.visual.noiseTexture);
                // _Time0 and _Time1 bound the dissolve in level time: with delay 1 and time 2 at
                // 10 seconds, it runs from 11 to 13.
                r.material.SetFloat("_Time0", Time.timeSinceLevelLoad + disappearanceDelay);
                r.material.SetFloat("_Time1", Time.timeSinceLevelLoad + disappearanceDelay + disappearanceTime);
                r.material.SetColor("_BorderColor", color);
            }
        }
    }

    /// <summary>
    /// Applies only to SkinnedMeshRenderer children; other renderer types need the generic
    /// overload.
    /// </summary>
    public void Dissolve(float disappearanceTime, float disappearanceDelay, Color color) {
        Dissolve<SkinnedMeshRenderer>(disappearanceTime, disappearanceDelay, color);
    }

    public void SetShadowAdaptiveMode(bool flag) {
        if (_shadowOcclusionController != null) {
            _shadowOcclusionController.SetAdaptiveMode(flag);
        }
    }

    public void ShowShadow(bool show) {
        _shadow.SetActive(show);
    }
}
