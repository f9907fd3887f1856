/*
 * Guides the player through buying one upgrade. It polls for the active UpgradeScreen and finds
 * the tree plate whose node id matches GetTargetNodeId. The tip points at that plate, or at
 * button1 with the subclass's text when button1 is shown. Once IsUpgraded reports true, or the
 * plate cannot be found, the back button is restored, the optional step is logged and the script
 * hands over to T.
 */
using UnityEngine;
using System;
using Zenmetor.Localization;

public abstract class TutorialScript_Base_Upgrade<T> : TutorialScript where T : TutorialScript
{
    UpgradeScreen _upgradeScreen;
    UpgradeTreeNodePlate _targetNodePlate;

    protected abstract string GetUpgradeTip();

    protected abstract bool IsUpgraded(UpgradeTreeNodePlate upgradeTreeNodePlate);

    /// <summary>
    /// Null means no analytics step is logged for this upgrade.
    /// </summary>
    protected abstract Tutorial.Step? GetTutorialStep();

    protected abstract int GetTargetNodeId();

    /// <summary>
    /// Set to zero in Awake; the drag block in Update runs only while it is positive.
    /// </summary>
    float dragForceFactor;

    void Awake()
    {
        dragForceFactor = 0;
    }

    void Start()
    {
    }

    void Update()
    {
        // The screen reference is refreshed at most every ScreenScanTimeout, and the node search
        // repeats only until a plate is found.
        if (this.DoRarely("WaitForUpgradeScreen", ScreenScanTimeout)) {
            _upgradeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
            if (_upgradeScreen && _targetNodePlate == null) {
                // Clears the back button action; every exit path below sets it back to
                // OpenHomeScreen.
                _upgradeScreen.SetBackButtonAction(null);
                Transform treeXItems = _upgradeScreen.transform.Find("Items/List/Tree");
                if (treeXItems != null) {
                    for (int i = 0, count = treeXItems.GetChildCount(); i < count; ++i) {
                        Transform child = treeXItems.GetChild(i);
                        UpgradeTreeNodePlate nodePlate = child.GetComponent<UpgradeTreeNodePlate>();
                        if (nodePlate) {
                            int nodeId = Convert.ToInt32(nodePlate.node.nodeId);
                            if (nodeId == GetTargetNodeId()) {
                                _targetNodePlate = nodePlate;
                                break;
                            }
                        }
                    }
                }

                // A tree without the target node skips this step instead of waiting.
                if (_targetNodePlate == null) {
                    _upgradeScreen.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
                    Singleton.tutorial.tip.Hide();
                    if(GetTutorialStep() != null)
                        GameAnalytics.LogTutorialStepCompleted((Tutorial.Step)GetTutorialStep());
                    Next<T>();
                    return;
                }
            }
        }

        if (_upgradeScreen) {
            if (dragForceFactor > 0f) {
                Vector3 tip = Singleton.tutorial.tip.transform.localPosition;
                _upgradeScreen.dragPanel.MoveRelative(Vector3.right * -tip.x * Time.deltaTime * dragForceFactor);
                _upgradeScreen.dragPanel.MoveRelative(Vector3.up * -tip.y * Time.deltaTime * dragForceFactor);

                float tipLengthCurrent = Mathf.Sqrt(tip.x * tip.x + tip.y * tip.y);
                float tipLengthMin = 0f;
                float dragForceFactor1 = 1f;
                float tipLengthMax = Mathf.Sqrt(UIUtil.ScreenWidth() * UIUtil.ScreenWidth() + UIUtil.ScreenHeight() * UIUtil.ScreenHeight());
                float dragForceFactor2 = 0f;
                // f is the tip's distance as a fraction of the screen diagonal. The factor decays
                // at 1 - f per second, e.g. f 0.25 gives 0.75 per second, and is clamped to 0..1.
                float f = (tipLengthCurrent - tipLengthMin) / (tipLengthMax - tipLengthMin);
                float forceSpeed = dragForceFactor1 * (1f - f) + dragForceFactor2 * f;

                dragForceFactor -= forceSpeed * Time.deltaTime;
                dragForceFactor = Mathf.Clamp01(dragForceFactor);
            }

            // An active button1 selects the text tip framed by the plate window; otherwise the
            // arrow points at the plate itself.
            if (_upgradeScreen.button1.gameObject.activeSelf) {
                Singleton.tutorial.tip.SetTarget(GetUpgradeTip(), Vector3.zero, _upgradeScreen.button1.transform, TutorialTip.Side.Top, 20, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, CalculatePlateWindow(_targetNodePlate));
            } else {
                if (_targetNodePlate) {
                    Singleton.tutorial.tip.SetTarget(_targetNodePlate.transform, TutorialTip.Side.Right);
                } else {
                    _upgradeScreen.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
                    Singleton.tutorial.tip.Hide();
                    Next<T>();
                }
            }


            // The guard in Next ensures one successor even if the missing-plate branch above also
            // called it this frame.
            if (IsUpgraded(_targetNodePlate)) {
                _upgradeScreen.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
                if (GetTutorialStep() != null)
                    GameAnalytics.LogTutorialStepCompleted((Tutorial.Step)GetTutorialStep());
                _targetNodePlate = null;
                Next<T>();
                return;
            }
        }
    }

    /// <summary>
    /// Min and max viewport corners from the plate centre and its BoxCollider size divided by
    /// screen size, or zeros without either.
    /// </summary>
    private Vector4 CalculatePlateWindow(UpgradeTreeNodePlate plate)
    {
        Vector4 window = new Vector4(0, 0, 0, 0);
        if (plate != null) {
            BoxCollider coll = plate.transform.collider as BoxCollider;
            if (coll != null) {
                Vector3 screenPos = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(plate.transform.position);
                window.x = screenPos.x - coll.size.x / (2 * UIUtil.ScreenWidth());
                window.y = screenPos.y - coll.size.y / (2 * UIUtil.ScreenHeight());
                window.z = window.x + coll.size.x / UIUtil.ScreenWidth();
                window.w = window.y + coll.size.y / UIUtil.ScreenHeight();
            }
        }
        return window;
    }
}
