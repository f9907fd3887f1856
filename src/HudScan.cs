/*
 * Runs a timed scan mode that slows time, plays enter and leave sounds, sweeps a color-correction
 * effect outward from the player and hangs on-screen pointer labels on characters and explosive
 * destructibles. Activate sets the timing parameters and creates one Scanner per target, each
 * paired in a dictionary with a pooled ScanInfo label. Update advances the sweep and calls
 * Deactivate once the duration has passed. Every LateUpdate, UpdateScanners clears the shared
 * label-overlap list, cycles the text channel every two seconds, lets each scanner reveal and
 * place its label, and returns the labels of dead or destroyed targets to the pool. Characters and
 * destructibles that join the scene while scan mode runs, or characters that join at any time
 * under an autoscan costume, get scanners as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.SoundManager;
using Zenmetor.Localization;
using UnityEngine;

public class HudScan : HudComponent
{
    /// <summary>
    /// Outline tints applied by CharacterScanner once a scan completes: EnemyOutlineColor for bots
    /// that are not informants and for drones, InformantOutlineColor for informant bots,
    /// HostageOutlineColor for hostages.
    /// </summary>
    public static Color EnemyOutlineColor = Util.ColorFromBytes(180, 180, 180, 255);
    public static Color InformantOutlineColor = Util.ColorFromBytes(180, 101, 0, 255);
    public static Color HostageOutlineColor = Util.ColorFromBytes(101, 180, 0, 255);
    public static Color ExplosiveOutlineColor = Util.ColorFromBytes(255, 4, 4, 255);

    /// <summary>
    /// One on-screen marker, made of a pointer line sprite and a text label, that is placed from a
    /// world position each frame and pushed along its line until it no longer overlaps other
    /// markers placed earlier in the same frame.
    /// </summary>
    private class ScanInfo
    {
        public enum PointerOrientation
        {
            Auto,
            Up,
            Down,
            Left,
            Right
        }

        /// <summary>
        /// Half-height and half-width of the box around a recorded label inside which a new label
        /// counts as overlapping; the Y value is also the length added to the line on each push.
        /// </summary>
        private const float IntersectionDistanceY = 24;
        private const float IntersectionDistanceX = 192;
        /// <summary>
        /// Capacity of the shared overlap arrays; labels placed after the 64th in a frame are still
        /// shown but are not recorded, so later labels are not pushed away from them.
        /// </summary>
        private const int MaxOccupiedPositions = 64;

        private Transform _lineTransform;
        private Transform _labelTransform;

        private GameObject _lineGameObject;
        private GameObject _labelGameObject;

        private UISprite _lineSprite;
        private UILabel _label;

        /// <summary>
        /// Builds the template marker from a parent object whose children must be named
        /// "DotAndLine" and "Label"; FindChild returns null otherwise, and the next lines would
        /// then throw.
        /// </summary>
        public ScanInfo(GameObject hudScanInfo)
        {
            _lineTransform = hudScanInfo.transform.FindChild("DotAndLine");
            _labelTransform = hudScanInfo.transform.FindChild("Label");

            _lineGameObject = _lineTransform.gameObject;
            _labelGameObject = _labelTransform.gameObject;

            _lineSprite = _lineGameObject.GetComponent<UISprite>();
            _label = _labelGameObject.GetComponent<UILabel>();

            // To force them to run OnDisable() at least once
            _lineGameObject.SetActive(false);
            _labelGameObject.SetActive(false);
        }

        /// <summary>
        /// Clones the template's two child objects and gives them the template's parent and local
        /// scale, so every pooled marker lives under the same HUD object as the template.
        /// </summary>
        public ScanInfo(ScanInfo scanInfo)
        {
            _lineGameObject = Instantiate(scanInfo._lineGameObject) as GameObject;
            _labelGameObject = Instantiate(scanInfo._labelGameObject) as GameObject;

            _lineTransform = _lineGameObject.transform;
            _labelTransform = _labelGameObject.transform;

            // Parent is set before scale is copied so the copied localScale is relative to the
            // same parent as the template's.
            Util.SetParent(_lineTransform, scanInfo._lineTransform.parent);
            Util.SetParent(_labelTransform, scanInfo._labelTransform.parent);

            _lineTransform.localScale = scanInfo._lineTransform.localScale;
            _labelTransform.localScale = scanInfo._labelTransform.localScale;

            _lineSprite = _lineGameObject.GetComponent<UISprite>();
            _label = _labelGameObject.GetComponent<UILabel>();

            // To force them to run OnDisable() at least once
            _lineGameObject.SetActive(false);
            _labelGameObject.SetActive(false);
        }

        /// <summary>
        /// Reads only the line object's state; the setter keeps the line and label in step, so the
        /// two are assumed to agree.
        /// </summary>
        public bool isActive
        {
            get
            {
                return _lineGameObject.activeSelf;
            }
            set
            {
                _lineGameObject.SetActive(value);
                _labelGameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Each push during overlap correction lengthens the line by 24 units along its local X
        /// axis.
        /// </summary>
        private static Vector3 LocalScaleCorrection = new Vector3(IntersectionDistanceY, 0, 0);
        /// <summary>
        /// Scale every marker's line is reset to at the start of SetPosition, so the line is 64
        /// units long before any overlap push.
        /// </summary>
        private static Vector3 BaseScale = new Vector3(64, 32, 1);
        /// <summary>
        /// Static and shared by every marker: UpdateScanners resets the count at the start of each
        /// frame, and each CorrectPosition call appends its final label position and angle.
        /// </summary>
        private static int _numOccupiedPositions = 0;
        private static Vector3[] _occupiedPositions = new Vector3[MaxOccupiedPositions];
        private static float[] _occupiedAngles = new float[MaxOccupiedPositions];
        private static Vector2 OneHalf = Vector2.one * 0.5f;

        /// <summary>
        /// Forgets all recorded labels; it must run once per frame before any SetPosition call, or
        /// labels would be pushed away from where other labels were in earlier frames.
        /// </summary>
        public static void CleanupOccupiedPositions()
        {
            _numOccupiedPositions = 0;
        }

        /// <summary>
        /// Moves this marker's label outward along its line until it is clear of every label
        /// already recorded this frame, then records it. After each push the whole list is checked
        /// again, because the new spot may overlap a label that was checked earlier.
        /// </summary>
        private void CorrectPosition(float angle)
        {
            // Brings negative angles into the 0 to 360 range so they compare with recorded angles,
            // for example -90 becomes 270.
            if (angle < 0) angle = 360 + angle;

            while (true)
            {
                bool foundFreePos = true;
                for (int idx = 0; idx < _numOccupiedPositions; ++idx)
                {
                    // Only labels whose pointer angles lie within 45 degrees of this one are
                    // tested. The difference is taken without wrapping, so 350 and 10 differ by
                    // 340 here and never interact.
                    if ((Mathf.Max(angle, _occupiedAngles[idx]) - Mathf.Min(angle, _occupiedAngles[idx])) >= 45f)
                        continue;

                    Vector3 occupiedPos = _occupiedPositions[idx];

                    int intersectionCount = 0;
                    Vector3 newScale;
                    Vector3 pos = _labelTransform.localPosition;

                    // The overlap box is 48 units tall and 384 wide around the recorded label's
                    // position.
                    if ((Mathf.Abs(pos.y - occupiedPos.y) <= IntersectionDistanceY) &&
                        (Mathf.Abs(pos.x - occupiedPos.x) <= IntersectionDistanceX))
                    {
                        newScale = _lineTransform.localScale;

                        Vector3 lblStPos = _lineTransform.localPosition;
                        Vector3 lblDelta = _lineTransform.right;

                        // Example: the line starts 64 long, so the label sits 64 units along its
                        // direction; one push makes the scale 88 and moves the label to 88 units,
                        // repeating until the label leaves the box.
                        while ((Mathf.Abs(pos.y - occupiedPos.y) <= IntersectionDistanceY) &&
                            (Mathf.Abs(pos.x - occupiedPos.x) <= IntersectionDistanceX))
                        {
                            newScale += LocalScaleCorrection;
                            pos = lblStPos + lblDelta * newScale.x;
                            ++intersectionCount;
                        }

                        // Applies the longer line and the moved label, then leaves the for loop so
                        // the outer loop re-checks every recorded label from the start.
                        if (intersectionCount > 0)
                        {
                            _lineTransform.localScale = newScale;
                            _labelTransform.localPosition = pos;
                            foundFreePos = false;
                            break;
                        }
                    }
                }

                // Reached only after a full pass with no overlap; the position is recorded if
                // there is room, and the search ends either way.
                if (foundFreePos)
                {
                    if (_numOccupiedPositions < MaxOccupiedPositions)
                    {
                        _occupiedPositions[_numOccupiedPositions] = _labelTransform.localPosition;
                        _occupiedAngles[_numOccupiedPositions] = angle;
                        ++_numOccupiedPositions;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Projects a world point into HUD space, hides the marker when the point is off screen or
        /// behind the camera, points the line in the requested direction, puts the label at the
        /// line's end, resolves overlaps for Auto, Up and Down, and picks the label pivot from the
        /// angle.
        /// </summary>
        public void SetPosition(Vector3 worldPos, PointerOrientation pointerOrientation)
        {
            // Viewport coordinates run from 0 to 1; subtracting 0.5 centres them, so visible
            // points fall between -0.5 and 0.5 on each axis.
            Vector2 screenPos = Scene.Camera.camera.WorldToViewportPoint(worldPos);
            screenPos -= OneHalf;

            // Cosine of the angle between the camera's forward direction and the direction to the
            // point; a negative value means the point is behind the camera, where the viewport
            // projection can still land inside the screen.
            float viewAngle = Vector3.Dot(Scene.Camera.transform.forward.normalized, (worldPos - Scene.Camera.transform.position).normalized);

            if ((screenPos.x < -0.5f) || (screenPos.x > 0.5f) || (screenPos.y < -0.5f) || (screenPos.y > 0.5f) ||
                (viewAngle < 0))
            {
                if (isActive)
                    isActive = false;
                return;
            }
            else if (!isActive)
                isActive = true;

            // Scales the centred viewport offset to HUD units, for example x = 0.25 on a 1280-wide
            // screen gives 320; z = -5 sets the marker's depth.
            _lineTransform.localPosition = new Vector3(screenPos.x * UIUtil.ScreenWidth(), screenPos.y * UIUtil.ScreenHeight(), -5);

            float angleZ = 0;
            switch(pointerOrientation)
            {
                case PointerOrientation.Down:
                    angleZ = 270;
                    break;
                case PointerOrientation.Left:
                    angleZ = 180;
                    break;
                case PointerOrientation.Up:
                    angleZ = 90;
                    break;
                case PointerOrientation.Right:
                    angleZ = 0f;
                    break;
                default:
                    // if screenPos = (0, 0), this vector/direction will be invalid
                    Vector3 dir = new Vector3(screenPos.x, 0, screenPos.y);
                    dir.Normalize();
                    // Auto points the line away from the screen centre, using the centred offset
                    // as a direction.
                    angleZ = Util.SignedAngleXZ(dir, Vector3.right);
                    break;
            }

            _lineTransform.localRotation = Quaternion.Euler(0, 0, angleZ);
            // Resetting to BaseScale every frame undoes the previous frame's overlap pushes before
            // they are worked out again.
            _lineTransform.localScale = BaseScale;

            // Places the label at the far end of the line: the line's right vector scaled by its
            // 64-unit length.
            _labelTransform.localPosition = _lineTransform.localPosition + (_lineTransform.right * _lineTransform.localScale.x);

            // Left and Right pointers skip overlap correction, so they are neither pushed nor
            // recorded for other labels to avoid.
            switch (pointerOrientation)
            {
                case PointerOrientation.Auto:
                case PointerOrientation.Up:
                case PointerOrientation.Down:
                    CorrectPosition(angleZ);
                    break;
            }

            // The pivot sits on the side of the label nearest the line end so the text grows away
            // from the pointer: Right gives 0 and a Left pivot, Up gives 90 and Bottom, Left gives
            // 180 and Right, Down gives 270 and Top. Negative Auto angles are not wrapped here, so
            // -90 also falls to Top.
            if ((angleZ > -45f) && (angleZ <= 45f))
            {
                if (_label.pivot != UIWidget.Pivot.Left)
                    _label.pivot = UIWidget.Pivot.Left;
            }
            else if ((angleZ > 45f) && (angleZ <= 135f))
            {
                if (_label.pivot != UIWidget.Pivot.Bottom)
                    _label.pivot = UIWidget.Pivot.Bottom;
            }
            else if ((angleZ > 135f) && (angleZ <= 225f))
            {
                if (_label.pivot != UIWidget.Pivot.Right)
                    _label.pivot = UIWidget.Pivot.Right;
            }
            else
            {
                if (_label.pivot != UIWidget.Pivot.Top)
                    _label.pivot = UIWidget.Pivot.Top;
            }
        }

        public void SetText(string text)
        {
            _label.text = text;
        }

        public void SetAlpha(float alpha)
        {
            _lineSprite.alpha = alpha;
            _label.alpha = alpha;
        }
    }

    /// <summary>
    /// A scanner decides when its marker appears, where it points and what it says. UpdateScanners
    /// calls Update every frame and UpdateText when the channel changes, for as long as IsActive is
    /// true.
    /// </summary>
    private abstract class Scanner
    {
        /// <summary>
        /// Text channels that UpdateScanners cycles through in the order Hint, Name, Health.
        /// </summary>
        public enum Channel
        {
            Hint,
            Name,
            Health
        }

        /// <summary>
        /// Seconds each channel stays on screen before UpdateScanners moves to the next.
        /// </summary>
        public const float ScanTextTimeout = 2f;

        /// <summary>
        /// Label colour markup; each coloured string is closed with "[-]".
        /// </summary>
        public const string GrayColor = "[7F7F7F]";
        public const string GreenColor = "[4CA44C]";
        public const string RedColor = "[BA1919]";
        public const string YellowColor = "[CCB935]";

        public abstract bool IsActive();
        public abstract void Update(ScanInfo scanInfo);
        public abstract void UpdateText(ScanInfo scanInfo, Channel channel);

        /// <summary>
        /// Called for every active scanner when point shooting is deactivated.
        /// </summary>
        public virtual void OnDeactivatePointShooting() { }
    }

    /// <summary>
    /// Reveals a non-player character after a distance-based delay, marks its weak spot once,
    /// outlines it, and keeps its marker above the head.
    /// </summary>
    private class CharacterScanner : Scanner
    {
        private Character _character;
        private Hostage _characterAsHostage;
        private Bot _characterAsBot;
        private Drone _characterAsDrone;
        private Chicken _characterAsChicken;
        private float _scanTimeLeft;
        private float _damageModifier;
        private bool _autoscan;
        private bool _isOutlined;

        /// <summary>
        /// scanDuration is the delay before the marker appears; autoscan is true for scans started
        /// outside scan mode and selects the costume's weak-spot settings.
        /// </summary>
        public CharacterScanner(Character character, float scanDuration, float damageModifier, bool autoscan)
        {
            _character = character;
            _scanTimeLeft = scanDuration;
            _damageModifier = damageModifier;
            _autoscan = autoscan;
            _isOutlined = false;

            if (_character)
            {
                // This represents a performance optimization so we don't have to repeat this cast in Update() loops
                // Note: Change the order of the casts so more common characters appear closer to the top of the list.
                _characterAsHostage = _character as Hostage;
                _characterAsBot = _character as Bot;
                _characterAsDrone = _character as Drone;
                _characterAsChicken = _character as Chicken;
            }
        }

        /// <summary>
        /// Clearing the flag makes the next Update call after the delay reapply the outline.
        /// </summary>
        public override void OnDeactivatePointShooting()
        {
            _isOutlined = false;
        }

        /// <summary>
        /// Unity's object bool is false once the character has been destroyed, so the scanner's
        /// marker is then recycled by UpdateScanners.
        /// </summary>
        public override bool IsActive()
        {
            return _character ? true : false;
        }

        /// <summary>
        /// Counts down the reveal delay, then on the first revealed frame shows the marker and
        /// performs the one-time scan, and on every later frame re-applies the outline if needed
        /// and moves the marker.
        /// </summary>
        public override void Update(ScanInfo scanInfo)
        {
            if (!_character)
                return;

            // Real time is used so the bullet time started by Activate does not stretch the delay,
            // and nothing counts while the game is paused.
            _scanTimeLeft -= TimeControl.IsPaused() ? 0f : TimeControl.realTimeDelta;

            // Apply effects when scan animation is complete
            if (_scanTimeLeft < 0f)
            {
                // Marker visibility doubles as a "first revealed frame" flag; SetPosition also
                // hides the marker off screen, so this block can run again when the target comes
                // back into view, while the IsScanned check keeps the weak-spot mark from being
                // made twice.
                if (!scanInfo.isActive)
                {
                    scanInfo.isActive = true;
                    scanInfo.SetAlpha(1f);
                    UpdateText(scanInfo, Channel.Hint);

                    if (!_character.IsScanned())
                    {
                        // Determine what types of weak spots we're marking on screen 
                        bool scanWeakPoints = !_autoscan ? true : Scene.Player.costumeData.autoscanWeakPoints;
                        bool scanSurrenderPoints = !_autoscan ? true : Scene.Player.costumeData.autoscanSurrenderPoints;
                        bool scanDestructPoints = !_autoscan ? false : Scene.Player.costumeData.autoscanDestructPoints;

                        // Informants are only scanned for weak spots when surrender points are
                        // being marked.
                        if (_characterAsBot && _characterAsBot.IsInformant() && !scanSurrenderPoints)
                        {
                            scanWeakPoints = false;
                        }

                        if (scanWeakPoints)
                        {
                            // show mark
                            _character.Scan(_damageModifier, scanDestructPoints);

                            // Only enemies get an on-screen weak-spot mark, and it is created only
                            // if Scan left the character with a weak spot.
                            if (_character.GetWeakSpot() && _character.IsEnemy())
                            {
                                GameObject result = Util.CreateGameObject("HudWeakSpot");
                                HudWeakSpot mark = result.GetComponent<HudWeakSpot>();
                                // Informant bots get a green mark and bots with explosive weak
                                // spots a red one; other marks keep the HudWeakSpot default
                                // colour.
                                mark.targetCollider = _character.GetWeakSpot() ? _character.GetWeakSpot().collider : null;

                                // The convention for colors for now is green for surrender weak point, red for destruct weak points
                                if (_characterAsBot)
                                {
                                    if (_characterAsBot.IsInformant())
                                    {
                                        mark.spriteColor = Color.green;
                                    }
                                    else if (_character.WeakSpotIsExplosive())
                                    {
                                        mark.spriteColor = Color.red;
                                    }
                                }
                            }
                        }
                    }
                }

                // Outlines are applied once per scanner while the character lives; hostages, bots
                // and drones get tinted outlines, and any other character type only sets the flag.
                if (!_isOutlined && _character && _character.IsAlive())
                {
                    _isOutlined = true;
                
                    if (_characterAsHostage)
                    {
                        Singleton.visual.HideOverlays(_character.gameObject);
                        Singleton.visual.ShowOutline(_character.gameObject, HostageOutlineColor, false);
                    }
                    
                    if (_characterAsBot)
                    {
                        Singleton.visual.HideOverlays(_character.gameObject);
                        Singleton.visual.ShowOutline(_character.gameObject, _characterAsBot && _characterAsBot.IsInformant() ? InformantOutlineColor : EnemyOutlineColor, false);
                    }

                    if (_characterAsDrone)
                    {
                        Singleton.visual.HideOverlays(_character.gameObject);
                        Singleton.visual.ShowOutline(_character.gameObject, EnemyOutlineColor, false);
                    }
                }

                // Pointing Up keeps character labels in overlap correction; characters without a
                // head bone use their root position.
                scanInfo.SetPosition(_character.headBone ? _character.headBone.position : _character.transform.position, ScanInfo.PointerOrientation.Up);
            }
        }

        /// <summary>
        /// Sets the label for the requested channel; a destroyed character gets an empty label.
        /// </summary>
        public override void UpdateText(ScanInfo scanInfo, Channel channel)
        {
            if (!_character)
            {
                scanInfo.SetText(string.Empty);
                return;
            }

            switch (channel)
            {
                case Channel.Hint:
                    if (_character.IsAlive())
                    {
                        if (_characterAsHostage)
                        {
                            // Hint text depends on type and life state: hostages read RESCUE or
                            // DECEASED, bots read CAPTURE or CAPTURED only when scanned informants
                            // and NEUTRALIZE or NEUTRALIZED otherwise, hostile drones read
                            // NEUTRALIZE or NEUTRALIZED, and anything else is blank.
                            scanInfo.SetText(GreenColor + Strings.GetString("RESCUE") + "[-]");
                        }
                        else if (_characterAsBot)
                        {
                            scanInfo.SetText((_characterAsBot.IsScanned() && _characterAsBot.IsInformant()) ? GreenColor + Strings.GetString("CAPTURE") + "[-]" : RedColor + Strings.GetString("NEUTRALIZE") + "[-]");
                        }
                        else if (_characterAsDrone && !_characterAsDrone.IsFriend())
                        {
                            scanInfo.SetText(RedColor + Strings.GetString("NEUTRALIZE") + "[-]");
                        }
                        else
                        {
                            scanInfo.SetText(string.Empty);
                        }
                    }
                    else
                    {
                        if (_characterAsHostage)
                        {
                            scanInfo.SetText(RedColor + Strings.GetString("DECEASED") + "[-]");
                        }
                        else if (_characterAsBot)
                        {
                            scanInfo.SetText((_characterAsBot.IsScanned() && _characterAsBot.IsInformant()) ? GreenColor + Strings.GetString("CAPTURED") + "[-]" : GrayColor + Strings.GetString("NEUTRALIZED") + "[-]");
                        }
                        else if (_characterAsDrone && !_characterAsDrone.IsFriend())
                        {
                            scanInfo.SetText(GrayColor + Strings.GetString("NEUTRALIZED") + "[-]");
                        }
                        else
                        {
                            scanInfo.SetText(string.Empty);
                        }
                    }

                    break;

                case Channel.Name:
                    // The name from GetName is used as a localisation key and shown in upper case.
                    scanInfo.SetText(Strings.GetString(_character.GetName()).ToUpper());
                    break;

                case Channel.Health:
                    {
                        // Health as a clamped whole percentage, for example 37.5 of 50 gives 75%;
                        // overheal or negative health shows 100% or 0%.
                        int percent = (int)Mathf.Clamp(100f * _character.health / _character.healthTotal, 0, 100);
                        scanInfo.SetText(percent.ToString() + "%");
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Adds a second, white "WEAK SPOT" marker on a scanned character's weak spot; StartScan
    /// creates it only for chickens while the tutorial runs.
    /// </summary>
    private class WeakSpotScanner : Scanner
    {
        private Character _character;

        public WeakSpotScanner(Character character)
        {
            _character = character;
        }

        public override bool IsActive()
        {
            return _character ? true : false;
        }

        /// <summary>
        /// Has no delay: the marker appears as soon as the character is scanned and has a weak
        /// spot, and stays hidden until then.
        /// </summary>
        public override void Update(ScanInfo scanInfo)
        {
            if (!_character)
                return;
            if (!_character.IsScanned())
                return;
            if (!_character.GetWeakSpot())
                return;

            if (!scanInfo.isActive)
            {
                scanInfo.isActive = true;
                scanInfo.SetAlpha(1f);
                UpdateText(scanInfo, Channel.Hint);
            }

            // The Right pointer keeps this marker out of overlap correction, so it neither moves
            // nor pushes the character's own label.
            scanInfo.SetPosition(_character.GetWeakSpot().bounds.center, ScanInfo.PointerOrientation.Right);
        }

        public override void UpdateText(ScanInfo scanInfo, Channel channel)
        {
            if (!_character || !_character.IsScanned() || !_character.GetWeakSpot())
            {
                scanInfo.SetText(string.Empty);
                return;
            }

            scanInfo.SetText("[FFFFFF]" + Strings.GetString("WEAK SPOT") + "[-]");
        }
    }

    /// <summary>
    /// Reveals a destructible after a distance-based delay and labels it by type and remaining hit
    /// points.
    /// </summary>
    private class DestructibleScanner : Scanner
    {
        private Destructible _destructible;
        private DestructibleObject _destructibleObject;
        private DestructibleBox _destructibleBox;
        private DestructibleCar _destructibleCar;
        private DestructibleProxy _destructibleProxy;
        private DestructibleBarrel _destructibleBarrel;
        private float _scanTimeLeft;
        private bool _isOutlined;

        public DestructibleScanner(Destructible destructible, float scanDuration)
        {
            _destructible = destructible;
            _scanTimeLeft = scanDuration;
            
            if (_destructible)
            {
                // This represents a performance optimization so we don't have to repeat this cast in Update() loops
                // Note: Change the order of the casts so more common destructibles appear closer to the top of the list.
                _destructibleObject = _destructible as DestructibleObject;
                _destructibleBox = _destructible as DestructibleBox;
                _destructibleCar = _destructible as DestructibleCar;
                _destructibleProxy = _destructible as DestructibleProxy;
                _destructibleBarrel = _destructible as DestructibleBarrel;
            }
        }

        public override bool IsActive()
        {
            // Also inactive once destroyed, so the marker is recycled when the object breaks, not
            // only when it is deleted.
            return _destructible ? !_destructible.IsDestroyed() : false;
        }

        public override void Update(ScanInfo scanInfo)
        {
            if (!_destructible)
                return;

            _scanTimeLeft -= TimeControl.IsPaused() ? 0f : TimeControl.realTimeDelta;

            // Uses <= where CharacterScanner uses <, so a zero delay reveals a destructible on the
            // first frame.
            if (_scanTimeLeft <= 0f)
            {
                if (!scanInfo.isActive)
                {
                    scanInfo.isActive = true;
                    scanInfo.SetAlpha(1f);
                    UpdateText(scanInfo, Channel.Hint);
                }

                // Cars, proxies and barrels set the outline flag once; the flag is not reset by
                // OnDeactivatePointShooting here.
                if (!_isOutlined)
                {
                    if (_destructibleCar || _destructibleProxy || _destructibleBarrel)
                    {
                        _isOutlined = true;
                    }
                }

                scanInfo.SetPosition(_destructible.center, ScanInfo.PointerOrientation.Up);
            }
        }

        public override void UpdateText(ScanInfo scanInfo, Channel channel)
        {
            if (!_destructible)
            {
                scanInfo.SetText(string.Empty);
                return;
            }

            // Takes the hit points of whichever type the object is; proxies always count as 1 and
            // other types as 0.
            float hitPoints = 0f;
            if (_destructibleObject)
            {
                hitPoints = _destructibleObject.hitPoints;
            }
            else if (_destructibleBox)
            {
                hitPoints = _destructibleBox.hitPoints;
            }
            else if (_destructibleCar)
            {
                hitPoints = _destructibleCar.hitPoints;
            }
            else if (_destructibleProxy)
            {
                hitPoints = 1f;
            }
            else if (_destructibleBarrel)
            {
                hitPoints = _destructibleBarrel.hitPoints;
            }
            // With no hit points left the method returns before changing the label, so it keeps
            // whatever text it last had.
            if (hitPoints <= 0f)
            {
                return;
            }

            switch (channel)
            {
                case Channel.Hint:
                    if (_destructibleObject)
                    {
                        scanInfo.SetText(YellowColor + Strings.GetString("DESTRUCTIBLE") + "[-]");
                    }
                    else if (_destructibleBox)
                    {
                        scanInfo.SetText(GreenColor + Strings.GetString("DESTRUCTIBLE") + "[-]");
                    }
                    else if (_destructibleCar)
                    {
                        scanInfo.SetText(RedColor + Strings.GetString("EXPLOSIVE") + "[-]");
                    }
                    else if (_destructibleProxy)
                    {
                        scanInfo.SetText(RedColor + Strings.GetString("EXPLOSIVE") + "[-]");
                    }
                    else if (_destructibleBarrel)
                    {
                        scanInfo.SetText(RedColor + Strings.GetString("EXPLOSIVE") + "[-]");
                    }
                    else
                    {
                        scanInfo.SetText(string.Empty);
                    }

                    break;

                case Channel.Name:
                    if (_destructibleObject)
                    {
                        scanInfo.SetText(Strings.GetString("COVER"));
                    }
                    else if (_destructibleBox)
                    {
                        scanInfo.SetText(Strings.GetString("CRATE"));
                    }
                    else if (_destructibleCar)
                    {
                        scanInfo.SetText(Strings.GetString("CAR"));
                    }
                    else if (_destructibleProxy)
                    {
                        scanInfo.SetText(Strings.GetString("CAR"));
                    }
                    else if (_destructibleBarrel)
                    {
                        scanInfo.SetText(Strings.GetString("BARREL"));
                    }
                    else
                    {
                        scanInfo.SetText(string.Empty);
                    }

                    break;

                case Channel.Health:
                    if (_destructibleObject)
                    {
                        // Percent is truncated, not rounded or clamped, for example 50 of 150 hit
                        // points gives 33%.
                        int percent = (int)(100f * _destructibleObject.hitPoints / _destructibleObject.maxHitPoints);
                        scanInfo.SetText(percent.ToString() + "%");
                    }
                    else if (_destructibleBox)
                    {
                        int percent = (int)(100f * _destructibleBox.hitPoints / _destructibleBox.maxHitPoints);
                        scanInfo.SetText(percent.ToString() + "%");
                    }
                    else if (_destructibleCar)
                    {
                        int percent = (int)(100f * _destructibleCar.hitPoints / _destructibleCar.maxHitPoints);
                        scanInfo.SetText(percent.ToString() + "%");
                    }
                    else if (_destructibleProxy)
                    {
                        // Proxies have no hit points of their own here and always read full.
                        scanInfo.SetText("100%");
                    }
                    else if (_destructibleBarrel)
                    {
                        int percent = (int)(100f * _destructibleBarrel.hitPoints / _destructibleBarrel.maxHitPoints);
                        scanInfo.SetText(percent.ToString() + "%");
                    }
                    else
                    {
                        scanInfo.SetText(string.Empty);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// True between Activate and Deactivate; it also decides whether new character scanners are
    /// manual or autoscan.
    /// </summary>
    private bool _isRunning = false;
    /// <summary>
    /// Real seconds since Activate, paused with the game; it drives the sweep and the automatic
    /// Deactivate.
    /// </summary>
    private float _scanRealTime = 0f;

    private ISoundEffect _activationEffect;
    private ISoundEffect _deactivationEffect;

    // Parameters for scan effects.
    
    private float ScanDuration = 3.0f;
    /// <summary>
    /// Defaults for the scan settings; Activate overwrites all of them, so these only matter for
    /// autoscans started before the first activation.
    /// </summary>
    private float ScanTimeScale = 0.125f;
    private float ScanDistance0 = 1f;
    private float ScanTime0 = 0.5f;
    private float ScanDistance1 = 25f;
    private float ScanTime1 = 2f;

    /// <summary>
    /// Only destructibles within this many units of the player are scanned on activation;
    /// characters and later-added objects have no distance limit.
    /// </summary>
    private float MaxScanInfoDistance = 15f;

    /// <summary>
    /// Pool of hidden markers taken by StartScan and refilled by CleanupScanners and
    /// UpdateScanners.
    /// </summary>
    private List<ScanInfo> _scanInfoCache = new List<ScanInfo>();
    /// <summary>
    /// Scratch list so finished scanners can be removed after iterating _activeScanners, which
    /// cannot be changed while enumerating it.
    /// </summary>
    private List<Scanner> _inactiveScanners = new List<Scanner>();
    /// <summary>
    /// Hidden prototype that new markers are cloned from when the pool is empty.
    /// </summary>
    private ScanInfo _scanInfoTemplate;
    /// <summary>
    /// Every live scanner and the marker it owns; a marker is in here or in the pool, never both.
    /// </summary>
    private Dictionary<Scanner, ScanInfo> _activeScanners = new Dictionary<Scanner, ScanInfo>();

    /// <summary>
    /// Channel that the next timeout will display; it always runs one step ahead of the text on
    /// screen.
    /// </summary>
    private Scanner.Channel _currentChannel = Scanner.Channel.Hint;
    /// <summary>
    /// Restarted with ScanTextTimeout each time the channel changes; while it runs, label text is
    /// left alone.
    /// </summary>
    private GTCountdownTimer _currentChannelTimeout = new GTCountdownTimer();

    private float _weakSpotDamageModifier = 1f;
    
    /// <summary>
    /// Creates the template marker under this HUD object before any scan can ask for clones.
    /// </summary>
    private void Awake()
    {
        enabled = true;
        GameObject hudScanInfoParent = Util.CreateGameObject("HudScanInfo");
        Util.SetParentAndReset(hudScanInfoParent.transform, transform);
        _scanInfoTemplate = new ScanInfo(hudScanInfoParent);
    }

    public void Init(HudPointShooting pointShooting)
    {
        pointShooting.onDeactivate += OnDeactivatePointShooting;
    }

    private void Start()
    {
        Singleton.events.onTaskChanged += OnTaskChanged;
    }

    /// <summary>
    /// Runs after every Update of the frame, so markers are placed from positions this frame's
    /// Updates produced.
    /// </summary>
    private void LateUpdate()
    {
        UpdateScanners();
    }

    /// <summary>
    /// Drives the colour-correction sweep while scan mode runs and ends scan mode after
    /// ScanDuration real seconds.
    /// </summary>
    private void Update()
    {
        if (!_isRunning)
            return;

        _scanRealTime += TimeControl.IsPaused() ? 0f : TimeControl.realTimeDelta;

        // Maps elapsed time to sweep radius along the line through (ScanTime0, 1) and (ScanTime1,
        // 25), unclamped. With a 3-second scan, times are 0.3 and 1.5, so at 0.9 s t = 0.5 and the
        // radius is 13; at 0 s t = -0.25 and the radius is -5.
        float t = (_scanRealTime - ScanTime0) / (ScanTime1 - ScanTime0);
        float scanDistance = (ScanDistance0 * (1 - t)) + (ScanDistance1 * t);
        Singleton.visual.SetColorCorrectionDistance(scanDistance);
        // Five times the fractional part of the level time, a sawtooth from 0 to 5 that repeats
        // every second.
        Singleton.visual.SetColorCorrectionAnimation(5f * (Time.timeSinceLevelLoad - Mathf.Floor(Time.timeSinceLevelLoad)));

        if (_scanRealTime >= ScanDuration)
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Detaches from the event hub only if it still exists and frees any sound effects this
    /// component fetched.
    /// </summary>
    private void OnDestroy()
    {
        if (Singleton.Exists())
        {
            Singleton.events.onTaskChanged -= OnTaskChanged;
        }
        
        if (_activationEffect != null)
        {
            _activationEffect.Dispose();
        }

        if (_deactivationEffect != null)
        {
            _deactivationEffect.Dispose();
        }
    }

    /// <summary>
    /// A task change ends a running scan.
    /// </summary>
    private void OnTaskChanged(Task task)
    {
        if (isRunning)
            Deactivate();
    }

    public bool isRunning { get { return _isRunning; } }

    /// <summary>
    /// Starts scan mode: sets the timing from scanDuration, enters open-ended bullet time, plays
    /// the enter sound, turns on colour correction, subscribes to scene additions, applies the scan
    /// modifier to every weapon, recycles any old markers and starts scanners for nearby explosive
    /// destructibles and all non-player characters.
    /// </summary>
    public void Activate(float accuracyModifier, float speed, float damageModifier, float weakSpotDamageModifier, float scanDuration, float modifierDuration)
    {
        if (_isRunning)
            return;

        // Becomes true here, before StartScan runs, so scanners created by this call are manual
        // scans.
        _isRunning = !_isRunning;

        ScanDuration = scanDuration;
        ScanTimeScale = speed;
        ScanDistance0 = 1f;
        // Markers appear 10 to 50 percent of the way through the scan: 0.1 of the duration for
        // targets within 1 unit, 0.5 for 25 units or more, interpolated linearly between.
        ScanTime0 = ScanDuration * 0.1f;
        ScanDistance1 = 25f;
        ScanTime1 = ScanDuration * 0.5f;
        MaxScanInfoDistance = 15f;
        _weakSpotDamageModifier = weakSpotDamageModifier;

        _scanRealTime = 0f;

        // Bullet time is given an unlimited duration and lasts until Deactivate stops it.
        Singleton.timeControl.RunBulletTime(float.MaxValue, ScanTimeScale, 0.25f, 0.25f, false);

        // The sound effect is fetched once and reused on later activations; OnDestroy disposes it.
        if (_activationEffect == null)
        {
            _activationEffect = SoundManager.Instance.GetEffect("scan_mode");
        }
        _activationEffect.Play();

        Singleton.visual.EnableColorCorrection("ColorRamp01");

        // New destructibles and characters are scanned only while scan mode runs; Deactivate
        // removes both handlers.
        Scene.OnDestructibleAdded += OnDestructibleAddedToScene;
        Scene.OnCharacterAdded += OnCharacterAddedToScene;

        // Adds the component when a weapon lacks one and re-initialises the existing one
        // otherwise.
        foreach (Weapon weapon in _player.inventory.weapons)
        {
            Util.GetOrAddComponent<ScanModifier>(weapon.gameObject).Init(damageModifier, accuracyModifier, modifierDuration);
        }

        // Recycles markers left over from the previous run, which Deactivate leaves on screen.
        CleanupScanners();

        // Only proxies, cars and barrels within MaxScanInfoDistance of the player's centre get
        // scanners.
        foreach (Destructible destructible in Scene.Destructibles)
        {
            if ((destructible.center - Scene.Player.Center()).magnitude > MaxScanInfoDistance)
                continue;

            if ((destructible is DestructibleProxy) ||
                (destructible is DestructibleCar) ||
                (destructible is DestructibleBarrel))
            {
                StartScan<Destructible>(destructible);
            }
        }

        // Every character except the player is scanned, whatever its distance.
        foreach (Character character in Scene.Chars)
        {
            // Skip Player
            if (character is Player)
                continue;

            StartScan(character);
        }

        Singleton.events.onScanModeStarted(0.0f);
    }

    /// <summary>
    /// Ends scan mode: stops bullet time, plays the leave sound, snaps colour correction off and
    /// stops listening for new objects. Active scanners and their markers are kept until the next
    /// Activate or until their targets go away.
    /// </summary>
    public void Deactivate()
    {
        if (!_isRunning)
            return;

        _isRunning = !_isRunning;

        Singleton.timeControl.StopBulletTime();

        if (_deactivationEffect == null)
        {
            _deactivationEffect = SoundManager.Instance.GetEffect("scan_mode_leave");
        }
        _deactivationEffect.Play();

        bool instantSwitch = true;
        Singleton.visual.DisableColorCorrection(instantSwitch);

        Scene.OnDestructibleAdded -= OnDestructibleAddedToScene;
        Scene.OnCharacterAdded -= OnCharacterAddedToScene;

        StopAllCoroutines();

        Singleton.events.onScanModeStopped(_scanRealTime);
    }

    /// <summary>
    /// Hides every marker, returns it to the pool and empties the scanner map.
    /// </summary>
    private void CleanupScanners()
    {
        while (_activeScanners.Count > 0)
        {
            // Removes the first entry each pass, since the dictionary cannot be changed inside a
            // foreach.
            Scanner scanner = _activeScanners.First().Key;
            ScanInfo scanInfo = _activeScanners.First().Value;

            scanInfo.isActive = false;
            _scanInfoCache.Add(scanInfo);
            _activeScanners.Remove(scanner);
        }
    }

    /// <summary>
    /// Re-applies the channel now on screen without advancing it; because _currentChannel is one
    /// step ahead, the predecessor is used, for example Name maps back to Hint.
    /// </summary>
    public void UpdateActiveScanners()
    {
        if (_activeScanners != null && _activeScanners.Count > 0)
        {
            Scanner.Channel nextChannel = _currentChannel;

            switch (_currentChannel)
            {
                case Scanner.Channel.Hint:
                    nextChannel = Scanner.Channel.Health;
                    break;

                case Scanner.Channel.Name:
                    nextChannel = Scanner.Channel.Hint;
                    break;

                default:
                    nextChannel = Scanner.Channel.Name;
                    break;
            }

            foreach (KeyValuePair<Scanner, ScanInfo> item in _activeScanners)
            {
                if (item.Key.IsActive())
                {
                    item.Key.UpdateText(item.Value, nextChannel);
                }
            }
        }
    }

    /// <summary>
    /// Per-frame scanner pass: resets label overlap, switches channel text when the timeout ends,
    /// updates active scanners and recycles inactive ones.
    /// </summary>
    private void UpdateScanners()
    {
        // Must come before any scanner's Update, because each SetPosition in this pass adds to the
        // overlap list.
        ScanInfo.CleanupOccupiedPositions();

        // When the timeout has ended, every active label shows _currentChannel, then the channel
        // advances Hint to Name to Health and back.
        if (!_currentChannelTimeout.IsRunning())
        {
            foreach (KeyValuePair<Scanner, ScanInfo> item in _activeScanners)
            {
                if (item.Key.IsActive())
                {
                    item.Key.UpdateText(item.Value, _currentChannel);
                }
            }

            switch (_currentChannel)
            {
                case Scanner.Channel.Hint:
                    _currentChannel = Scanner.Channel.Name;
                    break;

                case Scanner.Channel.Name:
                    _currentChannel = Scanner.Channel.Health;
                    break;

                default:
                    _currentChannel = Scanner.Channel.Hint;
                    break;
            }

            // Each channel therefore stays up for ScanTextTimeout seconds, unless ForceScanUpdate
            // restarts the timer early.
            _currentChannelTimeout.Run(Scanner.ScanTextTimeout);
        }

        // Update runs in dictionary order, so earlier scanners record their labels first and later
        // ones are pushed away from them.
        foreach (KeyValuePair<Scanner, ScanInfo> item in _activeScanners)
        {
            if (item.Key.IsActive())
            {
                item.Key.Update(item.Value);
            }
            else
            {
                _inactiveScanners.Add(item.Key);
            }
        }

        // Markers of finished scanners are hidden and pooled after the loop, since the dictionary
        // cannot change during enumeration.
        foreach (Scanner scanner in _inactiveScanners)
        {
            ScanInfo scanInfo = _activeScanners[scanner];

            scanInfo.isActive = false;
            _scanInfoCache.Add(scanInfo);
            _activeScanners.Remove(scanner);
        }

        _inactiveScanners.Clear();
    }

    /// <summary>
    /// Starts a scanner for a character or destructible, with a reveal delay that grows with
    /// distance from the player.
    /// </summary>
    private void StartScan<T>(T target) where T : Component
    {
        if (!target)
            return;

        Vector3 characterPosition = target.transform.position;
        // With no scene or player, distance is measured from the world origin.
        Vector3 playerPosition = Scene.Exists() && Scene.Player ? Scene.Player.transform.position : Vector3.zero;
        float distanceFromPlayer = (characterPosition - playerPosition).magnitude;
        // Distance is clamped to the 1 to 25 range before mapping to delay. Example with a
        // 3-second scan: a target 13 units away gives t = 0.5 and a delay of 0.3 * 0.5 + 1.5 * 0.5
        // = 0.9 s, which is when the sweep radius in Update reaches 13.
        float t = Mathf.Clamp01((distanceFromPlayer - ScanDistance0) / (ScanDistance1 - ScanDistance0));
        float scanDuration = (ScanTime0 * (1 - t)) + (ScanTime1 * t);

        // Takes the oldest pooled marker or clones the template; it runs once per scanner added
        // below.
        Func<ScanInfo> scanInfoFunc = delegate()
            {
                ScanInfo scanInfo = null;
                if (_scanInfoCache.Count > 0)
                {
                    scanInfo = _scanInfoCache[0];
                    _scanInfoCache.RemoveAt(0);
                }
                else
                {
                    scanInfo = new ScanInfo(_scanInfoTemplate);
                }

                return scanInfo;
            };

        if (target is Character)
        {
            // The autoscan flag is the inverse of scan mode, so scans made outside a running scan
            // use the costume's autoscan settings.
            _activeScanners.Add(new CharacterScanner(target as Character, scanDuration, _weakSpotDamageModifier, !_isRunning), scanInfoFunc());

            // Display special text if this is a chicken and tutorial is active
            if (Tutorial.IsRunning() && target is Chicken)
            {
                _activeScanners.Add(new WeakSpotScanner(target as Character), scanInfoFunc());
            }
        }
        else if (target is Destructible)
        {
            // Inactive destructible objects get no scanner.
            if ((target as Destructible).gameObject.activeSelf)
            {
                _activeScanners.Add(new DestructibleScanner(target as Destructible, scanDuration), scanInfoFunc());
            }
        }
        else
        {
            // For other component types no scanner is made; a marker is taken and returned at
            // once, so an empty pool gains one new hidden clone.
            _scanInfoCache.Add(scanInfoFunc());
        }
    }

    /// <summary>
    /// Same type filter as Activate but with no distance limit.
    /// </summary>
    private void OnDestructibleAddedToScene(Destructible destructible)
    {
        if ((destructible is DestructibleProxy) ||
            (destructible is DestructibleCar) ||
            (destructible is DestructibleBarrel))
        {
            StartScan<Destructible>(destructible);
        }
    }

    private void OnCharacterAddedToScene(Character character)
    {
        // This is here so that when a reinforcement spawns in, we can scan it immediately
        if (character is Player)
            return;
        
        StartScan<Character>(character);
    }

    /// <summary>
    /// Lets every scanner reapply its outline on its next revealed frame.
    /// </summary>
    private void OnDeactivatePointShooting()
    {
        foreach (KeyValuePair<Scanner, ScanInfo> item in _activeScanners)
        {
            if (item.Key != null)
                item.Key.OnDeactivatePointShooting();
        }
    }

    /// <summary>
    /// Outside or inside scan mode, new non-player characters are scanned when the player's costume
    /// has autoscan turned on.
    /// </summary>
    private void OnAutoscanCharacterAddedToScene(Character character)
    {
        if (!Scene.Exists())
            return;

        if (!Scene.Player.costumeData.autoscan)
            return;

        if (character is Player)
            return;

        StartScan<Character>(character);
    }

    /// <summary>
    /// The autoscan handler stays subscribed from player registration to unregistration,
    /// independent of Activate and Deactivate.
    /// </summary>
    protected override void OnPlayerRegistered()
    {
        Scene.OnCharacterAdded += OnAutoscanCharacterAddedToScene;
    }

    protected override void OnPlayerUnregistered()
    {
        if (Scene.Exists())
        {
            Scene.OnCharacterAdded -= OnAutoscanCharacterAddedToScene;
        }
    }

    /// <summary>
    /// Restarts the channel countdown with zero length; UpdateScanners switches channel text on any
    /// frame where the countdown is not running.
    /// </summary>
    public void ForceScanUpdate()
    {
        _currentChannelTimeout.Run(0f);
    }

    /// <summary>
    /// Subscribes the destructible handler outside Activate; C# delegates invoke a handler once per
    /// subscription, so each call should be matched by RemoveDestructibleCallbacksToScene.
    /// </summary>
    public void AddDestructibleCallbacksToScene()
    {
        Scene.OnDestructibleAdded += OnDestructibleAddedToScene;
    }

    public void RemoveDestructibleCallbacksToScene()
    {
        Scene.OnDestructibleAdded -= OnDestructibleAddedToScene;
    }
}
