/*
 * On scene start, plays one fixed movie file that cannot be skipped and has no completion
 * callback.
 */
using UnityEngine;

public class MoviePlayerTest : MonoBehaviour
{
	void Start()
	{
		MoviePlayer.PlayMovie("GGN_Open_640x480.mov", false, null);
	}
}
