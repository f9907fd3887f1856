/*
 * Holds the tutorial until enough enemies are in cover, keeping every enemy invulnerable
 * meanwhile. It then makes them vulnerable again and hands over to T.
 */
using UnityEngine;

public class TutorialScript_Base_WaitForEnemyTakeCover<T> : TutorialScript where T : TutorialScript
{
    int _waitForNumberOfEnemies;
    bool _waitForPlayerInCover;

    /// <summary>
    /// Call right after adding the component; with the default count of zero and no player
    /// requirement, the wait ends at the first check once the HUD is active.
    /// </summary>
    public void Init(int waitForNumberOfEnemies, bool waitForPlayerInCover)
    {
        _waitForNumberOfEnemies = waitForNumberOfEnemies;
        _waitForPlayerInCover = waitForPlayerInCover;
    }

    void Update()
    {
        if (this.DoRarely("UPD", 0.25f)) {
            foreach (Character enemy in Scene.Enemies) {
                if (!enemy.isInvulnerable) {
                    enemy.isInvulnerable = true;
                }
            }

            // Both the enemy total and the number of Bots in any cover must reach the count.
            // Optionally the player must be in cover too, and the HUD must be showing.
            if (Scene.Enemies.Count >= _waitForNumberOfEnemies) {
                int numberOfEnemiesInCover = 0;
                foreach (Character enemy in Scene.Enemies) {
                    if (enemy is Bot && (enemy as Bot).IsInCoverAny()) {
                        numberOfEnemiesInCover++;
                    }
                }

                if (numberOfEnemiesInCover >= _waitForNumberOfEnemies) {
                    if ((_waitForPlayerInCover ? Scene.Player.IsInCoverAny() : true) && Singleton.nui.hud.gameObject.activeSelf) {
                        foreach (Character enemy in Scene.Enemies) {
                            enemy.isInvulnerable = false;
                        }
                        Next<T>();
                    }
                }
            }
        }
    }
}
