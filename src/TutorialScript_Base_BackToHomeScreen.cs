/*
 * Waits for the player to leave a window of type W, then runs T. It points the tip at the home
 * overlay's back button and, when a W window closes, hides the tip and moves on. Without an active
 * home overlay it moves on at once.
 */
using UnityEngine;
using System;
using Zenmetor.Localization;

public class TutorialScript_Base_BackToHomeScreen<T, W> : TutorialScript where T : TutorialScript where W : NUIWindow
{
    void Start()
    {
        Singleton.nui.windowManager.onWindowClose += OnWindowClose;
        // Removes the window handler on destroy, checking the singleton first.
        onDestroyDelegate += () => { if (Singleton.Exists()) Singleton.nui.windowManager.onWindowClose -= OnWindowClose; };
        HomeOverlay overlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if (overlay) {
            UpgradeScreen upgradeScreen = Singleton.nui.windowManager.FindActiveWindowOfType<UpgradeScreen>();
            UpgradeTreeNodePlate plate = null;
            if (upgradeScreen) {
                // Looks for the upgrade tree node with id 1 so the tip can also frame its plate.
                Transform treeXItems = upgradeScreen.transform.Find("Items/List/Tree");
                if (treeXItems != null) {
                    for (int i = 0, count = treeXItems.GetChildCount(); i < count; ++i) {
                        Transform child = treeXItems.GetChild(i);
                        UpgradeTreeNodePlate nodePlate = child.GetComponent<UpgradeTreeNodePlate>();
                        if (nodePlate) {
                            int nodeId = Convert.ToInt32(nodePlate.node.nodeId);
                            if (nodeId == 1) {
                                plate = nodePlate;
                                break;
                            }
                        }
                    }
                }
            }

            Transform backButton = overlay.transform.Find("TopMenu/BackButton");
            if (plate != null) {
                Singleton.tutorial.tip.SetTarget(null, Vector3.zero, backButton, TutorialTip.Side.Bottom, 20, int.MaxValue, 80, Tutorial.Speakers.Kim, null, true, CalculatePlateWindow(plate));
            } else {
                Singleton.tutorial.tip.SetTarget(backButton, TutorialTip.Side.Bottom);
            }
            // Makes the back button open the home screen; the upgrade step may have cleared this
            // action.
            overlay.SetBackButtonAction(Singleton.nui.OpenHomeScreen);
        } else {
            Singleton.tutorial.tip.Hide();
            Next<T>();
        }
    }

    /// <summary>
    /// Returns the plate's rectangle in viewport units as min x, min y, max x, max y, or all zeros
    /// without a plate or BoxCollider. E.g. centre (0.5, 0.5), collider 200 by 100 and screen 1000
    /// by 500 give (0.4, 0.4, 0.6, 0.6).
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

    /// <summary>
    /// Any closed window that is a W, including its subclasses, advances.
    /// </summary>
    void OnWindowClose(NUIWindow window)
    {
        if (window is W) {
            Singleton.tutorial.tip.Hide();
            Next<T>();
        }
    }
}
