/*
 * Shared base for HowToPlay steps, with empty Start and OnCharacterAdded.
 */
using UnityEngine;

public class TutorialScript_HowToPlay_EnemyAppearanceController : TutorialScript
{
    protected virtual void Start()
    {
    }

    protected void OnCharacterAdded(Character character)
    {
    }
}
