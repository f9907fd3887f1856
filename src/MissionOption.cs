/*
 * Loads mission tuning settings from named options into static properties that any code can read.
 * Each Process call looks at the option's name, parses its value and replaces only the matching
 * property, leaving the others as they were. List settings are split by Util.HumanListToList and
 * parsed entry by entry. The three cap settings are single floats converted with
 * Util.ConvertGeneric.
 */
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using ProBuilder2.Common;
using System.Diagnostics;
using SoundManagerLibrary;

public class MissionOption : BaseOption
{
	/// <summary>
	/// Set only by Process, so it stays null until its option has been processed.
	/// </summary>
	public static List<float> powerRatios { get; private set; }
	public static List<float> durationPenalties { get; private set; }
	public static List<int> intensityMods { get; private set; }
	public static List<float> healthMods { get; private set; }
	public static List<float> tPreShootMod { get; private set; }
	public static List<float> tSniperPreShootMod { get; private set; }

	public static float modCapFrom { get; private set; }
	public static float modCapTo { get; private set; }
	public static float modCapLow { get; private set; }

	public override void Process()
	{
		// A name that matches no case falls through the switch and changes nothing.
		switch (name)
		{
			case "powerRatios":
				// Each list entry goes through float.Parse with the invariant culture, which
				// throws on text it cannot read, so one bad entry aborts the whole option.
				powerRatios = Util.HumanListToList(value).Select(delegate(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }).ToList();
				break;
			case "durationPenalties":
				durationPenalties = Util.HumanListToList(value).Select(delegate(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }).ToList();
				break;
			case "intensityMods":
				// Unlike the float lists, these entries go through Int32.Parse with no culture
				// argument, so the current culture applies.
				intensityMods = Util.HumanListToList(value).Select(delegate(string s) { return Int32.Parse(s); }).ToList();
				break;
			case "healthMods":
				healthMods = Util.HumanListToList(value).Select(delegate(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }).ToList();
				break;
			case "tPreShootMod":
				tPreShootMod = Util.HumanListToList(value).Select(delegate(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }).ToList();
				break;
			case "tSniperPreShootMod":
				tSniperPreShootMod = Util.HumanListToList(value).Select(delegate(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }).ToList();
				break;
			case "modCapFrom": modCapFrom = Util.ConvertGeneric<float>(value); break;
			case "modCapTo": modCapTo = Util.ConvertGeneric<float>(value); break;
			case "modCapLow": modCapLow = Util.ConvertGeneric<float>(value); break;
		}
	}
}
