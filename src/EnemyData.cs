/*
 * Describes one enemy type: stats, timing values, weapon, model and color lists, and a mods
 * string. Process parses mods into a map from mod name to arguments and splits morph into a target
 * id, a condition and a value. HasMod, GetParam and DoWithParam read that map, so they rely on
 * Process having run. CheckAll cross-checks weapon, color and morph references against the loaded
 * tables.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class EnemyData : BaseData
{
    public string name;
    public int tier;
    public float speed;
    public float health;
    public float dps;
    public string weapons;
    public string models;
    public string colors;
    public string morph;
    public float score;
    public float close;
    public float medium;
    public float far;
    public float sniper;
    public float boss;
    public float sit;
    public float stand;
    public float sitUnc;
    public float standUnc;
    public string mods;

    public float tBeforeShoot;
    public float rBeforeShoot;
    public float tPreShoot;
    public float rPreShoot;
    public float tShoot;
    public float rShoot;
    public float tPostShoot;
    public float rPostShoot;
    public float tAfterShoot;
    public float rAfterShoot;
    public float tCovered;
    public float rCovered;
    public float recoverChance;

    public string uiName;
    public float damageToCoversFactor;
    public float explosiveDamageToCoversFactor;

    protected Dictionary<string, List<string>> xmods;

    public string morphTo;
    public string morphCond;
    public float morphValue;

    public override void Process()
    {
        xmods = Util.HumanModsToDictionary(mods);

        if (morph != string.Empty)
        {
            // morph is a three-item list: target id, condition and value. The value parses with
            // invariant culture, so a dot decimal works in any locale. A list with fewer than
            // three items throws.
            var args = Util.HumanListToList(morph);
            morphTo = args[0];
            morphCond = args[1];
            morphValue = float.Parse(args[2], CultureInfo.InvariantCulture);
        }
    }

    public override void Check()
    {
    }

    public static void CheckAll(IEnumerable<EnemyData> data)
    {
        // A weapon key matches either a lower-case weapon type name or a weapon id. Empty keys are
        // skipped.
        var wrongWeapons = data.Where(e => e.weapons.HumanListToDict().Keys.Where(w => w != string.Empty).Any(w =>
            !Singleton.data.weapons.Values.Any(ww => ww.type.ToString().ToLower() == w) &&
            !Singleton.data.weapons.Values.Any(ww => ww.id == w)));
        var wrongColors = data.Where(e => e.colors.HumanListToDict().Keys.Where(c => c != string.Empty).Any(c => !Singleton.data.colors.ContainsKey(c)));
        // morphTo must be the id of another row in the same set.
        var wrongMorphs = data.Where(e => e.morph != string.Empty && !data.Any(ee => ee.id == e.morphTo));
    }

    public bool HasMod(string mod)
    {
        return xmods.Keys.Contains(mod);
    }

    public void RemoveMod(string mod)
    {
        // This removes the mod only from this instance's parsed map. A later Process rebuilds the
        // map from mods.
        xmods.Remove(mod);
    }

    public bool HasParam(string mod, int index)
    {
        // For a mod with two arguments, index 1 exists and index 2 does not.
        return HasMod(mod) && index < xmods[mod].Count;
    }

    public T GetParam<T>(string mod, int index, T @default)
    {
        // The stored string is converted to T. A missing mod or index returns the default without
        // any conversion.
        return HasParam(mod, index) ? Util.ConvertGeneric<T>(xmods[mod][index]) : @default;
    }

    public T GetParam<T>(string mod, int index)
    {
        return GetParam(mod, index, default(T));
    }

    public void DoWithParam<T>(string mod, int index, System.Action<T> action)
    {
        // The action runs only when the argument exists, so no default value is ever passed to it.
        if (HasParam(mod, index))
        {
            action(GetParam<T>(mod, index));
        }
    }

    public bool CanBeInformant()
    {
        // Rows marked boss, sniper or robot are excluded.
        return !(HasMod("boss") || HasMod("sniper") || HasMod("robot"));
    }
}
