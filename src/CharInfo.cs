/*
 * Holds references to a character info panel's health bar, status icon and three text labels,
 * filled in Awake by name lookups. Create builds the element through NUIElement.Create.
 */
using System;
using UnityEngine;

public class CharInfo : NUIElement
{
	[NonSerialized]
	public Transform healthBarParent;
	[NonSerialized]
	public UIProgressBar healthBar;
	[NonSerialized]
	public UITexture statusIcon;
	[NonSerialized]
	public UILabel statusText, basicText, quickText;

	public static CharInfo Create()
	{
		return NUIElement.Create<CharInfo>();
	}

	void Awake()
	{
		// The parent transform and the progress bar are both looked up under the same "Health"
		// name.
		this.GetComponent(ref healthBarParent, "Health");
		this.GetComponent(ref healthBar, "Health");
		this.GetComponent(ref statusIcon, "StatusIcon");
		this.GetComponent(ref statusText, "StatusText");
		this.GetComponent(ref basicText, "BasicText");
		this.GetComponent(ref quickText, "QuickText");
	}
}
