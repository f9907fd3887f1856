using UnityEngine;

/// <summary>
/// Keeps the new stage's enemies invulnerable until three of them and the player are in cover, then
/// teaches focus mode.
/// </summary>
public class TutorialScript_HowToPlay_HowToFocusPart2 : TutorialScript_Base_WaitForEnemyTakeCover<TutorialScript_HowToPlay_HowToFocusPart3>
{
}
