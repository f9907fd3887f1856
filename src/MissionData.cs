/*
 * Describes one mission: its class, scene, difficulty, enemy counts, rewards, weapon and costume
 * requirements, and mastery conditions. The Is* predicates compare the class string exactly. Lock
 * state and completion are delegated to the player's mission progress. Reward strings are parsed
 * into integer lists on every read. The mastery text is parsed once, lazily, into a condition list
 * and a name-to-arguments map that the mastery members share.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MissionData : BaseData
{
    public string @class;
    public int tier;
    public int n;
    public string name;
    public int analyticsN;
    public string type;
    public string scene;
    public string description;
    public float power;
    public float suit;
    public string diffMod;
    public float energy;
    public float duration;
    public string intensity;
    public string rewardXp;
    public string rewardSc;
    public string rewardRp;
    public string mastery;
    public string giveWeapon;
    public string needWeapon;
    public string needWeaponType;
    public string needCostume;
    public int needCostumeLevel;
    public string stages;
    public int enemiesPerStage;
    public int enemiesOnScreen;
    public string enemiesVariety;
    public float informantsPercent;
    public int hostagesPerStage;
    public float killPercent = 100;
    public float durationTotal;
    public float robotShootingDistance = 4f;
    public string storyBoss;

    public bool IsStory()
    {
        return @class == "story";
    }

    public bool IsEscalation()
    {
        return @class == "escalation";
    }

    public bool IsTraining()
    {
        return @class == "training";
    }

    public bool IsDaily()
    {
        return @class == "daily";
    }

    public bool IsOnslaught()
    {
        return @class == "onslaught";
    }

    public bool IsHostage()
    {
        return @class == "hostage";
    }

    public bool IsSurvival()
    {
        return @class == "survival";
    }

    public bool IsSpecial()
    {
        return @class == "special";
    }

    public bool IsLocked()
    {
        return !IsPlayable();
    }

    public bool IsPlayable()
    {
        return Singleton.playerInfo.missions.IsPlayable(this);
    }

    public void Complete()
    {
        Singleton.playerInfo.missions.Complete(this);
    }

    static List<int> ParseReward(string reward)
    {
        // An empty reward string yields the list [0]. An entry that is not an integer makes
        // int.Parse throw.
        return (reward != string.Empty ? reward : "0").HumanListToList().Select(s => int.Parse(s)).ToList();
    }

    /// <summary>
    /// Each read parses the string again and returns a new list.
    /// </summary>
    public List<int> rewardXp_ { get { return ParseReward(rewardXp); } }
    public List<int> rewardSc_ { get { return ParseReward(rewardSc); } }
    public List<int> rewardRp_ { get { return ParseReward(rewardRp); } }

    public override void Process()
    {
        if (type == string.Empty)
        {
            // A mission without a type defaults to KillAll.
            type = "KillAll";
        }
    }

    public override void Check()
    {
    }

    public static void CheckAll(IEnumerable<MissionData> data)
    {
        System.Func<string, bool> CheckReward = r => ParseReward(r).Count.InArray(1, 3);

        var wrongRewards = data.Where(m => !(new[] { m.rewardXp, m.rewardSc, m.rewardRp }.All(r => CheckReward(r))));
        // giveWeapon may list several weapon ids, and each must be a key of the weapon table.
        var wrongWeapons = data.Where(m => m.giveWeapon != string.Empty)
            .SelectMany(m => m.giveWeapon.HumanListToList()).Where(w => !Singleton.data.weapons.ContainsKey(w));
        var wrongNeedWeapons = data.Where(m => m.needWeapon != string.Empty && !Singleton.data.weapons.ContainsKey(m.needWeapon));
        // Both sides are lower-cased, so needWeaponType matches regardless of case.
        var wrongNeedWeaponTypes = data.Where(m => m.needWeaponType != string.Empty && !Singleton.data.weapons.Values.Any(w => w.type.ToString().ToLower() == m.needWeaponType.ToLower()));
    }

    private void UnfoldMastery()
    {
        // Parsing runs once, and the non-null list marks it as done. Changes to mastery after the
        // first read are therefore not seen.
        if (_masteryConditions != null)
        {
            return;
        }

        _masteryConditions = new List<string>();
        _masteryUnfolded = new Dictionary<string, List<string>>();

        // mastery is a comma list of codes such as name(arg;arg). For example, "kills(10;head),
        // nohit" gives kills with the arguments 10 and head, and nohit with no arguments.
        var strings = mastery != string.Empty ? mastery.Split(",") : new string[0];
        foreach (var code in strings)
        {
            var split = code.Split("(");
            var name = split[0].Trim();
            // A repeated name is logged here, and the map Add below then throws on the duplicate
            // key.
            if (_masteryConditions.Exists(x => x == name))
            {
                Debug.LogError("Duplicated mastery condition: \"" + name + "\" in " + id + " (forbidden, wont work)");
            }
            var args = new List<string>();
            if (split.Length > 1)
            {
                var split2 = split[1].Split(";");
                // Only the last argument carries the closing parenthesis, so everything from ")"
                // onward is cut from it.
                split2[split2.Length - 1] = split2[split2.Length - 1].Split(")")[0];
                foreach (var arg in split2)
                {
                    args.Add(arg.Trim());
                }
            }
            _masteryConditions.Add(name);
            _masteryUnfolded.Add(name, args);
        }
    }

    private List<string> _masteryConditions;
    public List<string> masteryConditions { get { UnfoldMastery(); return _masteryConditions; } }
    public int masteryConditionsCount { get { return masteryConditions.Count; } }
    /// <summary>
    /// The count is recomputed from player progress on every read.
    /// </summary>
    public int fullfilledMasteryConditionsCount
    {
        get
        {
            int num = 0;
            foreach (var condition in masteryConditions)
            {
                if (Singleton.playerInfo.missions.IsMasteryConditionFulfilled(this, condition))
                {
                    num++;
                }
            }
            return num;
        }
    }
    private Dictionary<string, List<string>> _masteryUnfolded;
    public List<string> GetMasteryConditionArguments(string condition)
    {
        UnfoldMastery();
        // This throws for a condition the mission does not list, so check HasMasteryCondition
        // first.
        return _masteryUnfolded[condition];
    }
    public bool HasMasteryCondition(string condition)
    {
        UnfoldMastery();
        return _masteryUnfolded.ContainsKey(condition);
    }
}
