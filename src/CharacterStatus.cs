/*
 * Draws a floating info panel (CharInfo) above a character, with a health bar shown for a while
 * after damage, a timed status icon and status text, and short-lived floating report labels. Awake
 * creates and parents the panel, hides its parts, and subscribes to the character's damage, dying
 * and pre-destroy events. Update then sets visibility, scale and placement each frame from the
 * timers. Once Remove has run, charInfo is null, the component is disabled, and SetStatus,
 * SetStatusText and the Report methods do nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CharacterStatus : CharacterComponent {

    public enum Status {
        None,
        IsBoss
    }

    private Status charStatus;
    protected CountdownTimer statusTimer, statusTextTimer;
    /// <summary>
    /// Seconds left to show the health bar under ShowHealth.Usual; OnDamage sets it to 3, Update
    /// counts it down and resets it to 0 whenever the bar is hidden.
    /// </summary>
    protected float showHealthTime = 0f;
    protected ShowHealth showHealth = ShowHealth.Usual;
    protected bool rotateCharInfo = true;
    /// <summary>
    /// Labels cloned by Report, tracked so Remove can destroy any still alive; each clone also
    /// removes itself when its 3-second MiniScript finishes.
    /// </summary>
    private List<GameObject> _spawnedText = new List<GameObject>(4);

    protected CharInfo charInfo { get; private set; }

    protected enum ShowHealth {
        Usual,
        Never,
        Always
    }

    protected override void Awake() {
        base.Awake();

        LogTo("Char.Status");

        // The panel is created at runtime and parented with its local transform reset, so it moves
        // with the character.
        charInfo = CharInfo.Create();
        charInfo.gameObject.RemoveClonePostfix();
        charInfo.transform.SetParentAndReset(gameObject.transform);

        // Must come after charInfo is assigned, since SetHealthBarColor writes to
        // charInfo.healthBar.
        SetHealthBarColor();

        // Every part starts hidden; Update turns on the bar, icon and status text as needed, while
        // basicText and quickText stay hidden as templates that Report clones.
        charInfo.healthBarParent.gameObject.SetActive(false);
        charInfo.statusText.gameObject.SetActive(false);
        charInfo.statusIcon.gameObject.SetActive(false);
        charInfo.basicText.gameObject.SetActive(false);
        charInfo.quickText.gameObject.SetActive(false);

        _character.onDamage += OnDamage;
        _character.onDying += Hide;
        _character.onPreDestroy += Remove;
    }

    void OnDamage(Character character, DamageInfo info) {

        // Only positive damage restarts the 3-second display; zero damage leaves the countdown as
        // it is.
        if (info.actualDamage > 0f) {
            showHealthTime = 3f;
        }

        bool debug = false;
        if (debug && info.actualDamage > 0f) {
            ReportQuick(string.Format("-{0}{1}", Mathf.CeilToInt(info.actualDamage), info.actualDamage > info.damage ? " !" : info.actualDamage < info.damage ? " *" : string.Empty));
        }
    }

    protected override void Update() {

        if (charInfo == null) {
            return;
        }

        showHealthTime -= Time.deltaTime;

        // Always and Never ignore the countdown; Usual shows the bar only while time remains and
        // never on an object that has a Player component.
        bool showHealth =
            this.showHealth == ShowHealth.Always ? true :
            this.showHealth == ShowHealth.Never  ? false :
            showHealthTime > 0f && !GetComponent<Player>();

        if (showHealth) {
            charInfo.healthBarParent.gameObject.SetActive(true);
            charInfo.healthBar.progressValue = _character.health / _character.healthTotal;

            // Keeps the bar's thickness steady on screen: it measures how many pixels one world
            // unit along the camera's right spans at the panel and divides by that, adjusted for
            // fov. With fov 45 and 100 pixels per unit, ratio is 50 / 1 / 100 = 0.5; at 50 pixels
            // it is 1. The bar's width is the character's diameter.
            float ratio = 50f / (Scene.MainCamera.fov / 45f) / (Scene.MainCamera.WorldToScreenPoint(charInfo.transform.position) - Scene.MainCamera.WorldToScreenPoint(charInfo.transform.position + Scene.MainCamera.transform.right)).magnitude;
            charInfo.healthBarParent.transform.localScale = new Vector3(_character.Radius() * 2f, ratio, 1f);
        }
        else {
            charInfo.healthBarParent.gameObject.SetActive(false);
            showHealthTime = 0f;
        }

        bool showStatus = statusTimer != null && statusTimer.IsRunning() && _character.IsAlive();
        if (showStatus) {
            charInfo.statusIcon.gameObject.SetActive(true);
            float progress = statusTimer.Progress();
            // Alpha fades in over the first tenth of the timer and out over the last tenth
            // (progress 0.05 or 0.95 gives 0.5); in between, 1.2 plus a cosine with a 0.5-second
            // period, clamped to 0..1, mostly stays at 1 and briefly dips toward 0.2.
            charInfo.statusIcon.alpha = progress < 0.1f
                ? progress / 0.1f
                : (progress > 0.9f ? (1f - progress) / 0.1f : Mathf.Clamp01(1.2f + Mathf.Cos(Time.time % 0.5f / 0.5f * 2f * Mathf.PI)));
        }
        else {
            charInfo.statusIcon.gameObject.SetActive(false);
        }

        bool showStatusText = statusTextTimer != null && statusTextTimer.IsRunning() && _character.IsAlive();
        charInfo.statusText.gameObject.SetActive(showStatusText);

        if (rotateCharInfo) {
            // The panel is raised to 1.15 times the character's height and turned toward the
            // camera every frame.
            charInfo.transform.localPosition = new Vector3(0f, _character.Height() * 1.15f, 0f);
            charInfo.transform.RotateToCamera();
        }

        base.Update();
    }

    void Hide(Character character) {
        charInfo.gameObject.SetActive(false);
    }

    void Remove(Character character) {

        // Runs only while Singleton exists and charInfo is still set, so a second call does
        // nothing.
        if (Singleton.Exists() && charInfo != null) {

            charInfo.Remove();
            charInfo = null;

            enabled = false;

            foreach (var text in _spawnedText) {
                Destroy(text);
            }
            _spawnedText.Clear();
        }
    }

    public void SetStatus(Status status, float duration) {

        if (charInfo == null) {
            return;
        }

        charStatus = status;
        // The icon texture is loaded from Resources under the enum's name, so IsBoss loads
        // "IsBoss"; the new timer replaces any running one.
        charInfo.statusIcon.mainTexture = Resources.Load(charStatus.ToString()) as Texture2D;
        statusTimer = new CountdownTimer(duration);
    }

    public void SetStatusText(string text, float duration) {
        
        if (charInfo == null) {
            return;
        }

        charInfo.statusText.text = text;
        statusTextTimer = new CountdownTimer(duration);
    }

    public virtual void Report(string text) {
        if (charInfo && charInfo.basicText) {
            Report(charInfo.basicText.gameObject, text);
        }
    }

    public void ReportQuick(string text) {
        if (charInfo && charInfo.quickText) {
            Report(charInfo.quickText.gameObject, text);
        }
    }

    /// <summary>
    /// Clones the template label into the same parent at the template's local position, 0.3 lower
    /// when the object has a Player component, faces it to the camera once, then destroys it after
    /// 3 seconds and drops it from _spawnedText.
    /// </summary>
    void Report(GameObject obj, string text) {
        UILabel instOldText = (Instantiate(obj) as GameObject).GetComponent<UILabel>();
        _spawnedText.Add(instOldText.gameObject);

        instOldText.transform.parent = obj.transform.parent;
        instOldText.transform.localPosition = obj.transform.localPosition + (GetComponent<Player>() ? new Vector3(0f, -0.3f, 0f) : Vector3.zero);
        instOldText.text = text;

        instOldText.gameObject.AddComponent<MiniScript>().Charge(3f, null, null, null, delegate(MiniScript script) {
            Destroy(script.gameObject);
            _spawnedText.Remove(script.gameObject);
        });

        instOldText.transform.RotateToCamera();

        instOldText.gameObject.SetActive(true);
    }

    protected void SetHealthBarColor() {

        // Enemies, friends and everyone else each get their own bar color.
        Color color =
            _character.IsEnemy()  ? new Color(0.92f, 0.1f,  0.1f) :
            _character.IsFriend() ? new Color(0.2f,  0.75f, 1f) :
                                    new Color(1f,    0.79f, 0.01f);
        
        charInfo.healthBar.bar.color = color;
    }
}
