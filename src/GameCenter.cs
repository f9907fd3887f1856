using UnityEngine;

/// <summary>
/// The platform's achievements service, reached through the social SDK.
/// </summary>
public class GameCenter : MonoBehaviour
{
	public void ShowAchievements()
	{
		Zenmetor.Plugins.ASocial.PlayGameServices.ShowAchievements();
	}
}
