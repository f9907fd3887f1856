/*
 * Holds one wave of a mission stage as raw spawn and next-condition strings plus derived fields.
 * Process fills nextDelay and bossHealth from nextCond, SpawnWhom lazily caches the spawn map, and
 * CheckAll queries all waves grouped by mission, stage and wave.
 */
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

public class WaveData : BaseData
{
    public string mission;
    public int stage;
    public int wave;
    public string spawn;
    public int enemiesLeft;
    public string nextCond;
    public float timeLimit;
    public string intensity;
    public int informants;
    public float nextDelay;
    public float bossHealth;

    private Dictionary<string, int> _cachedSpawnDict;

    public override void Process ()
    {
        var nextCondDict = Util.HumanModsToDictionary(nextCond);
        // A missing key yields 0; otherwise the key's first value is parsed with the invariant
        // culture, so '.' is the decimal separator in any locale.
        nextDelay = nextCondDict.ContainsKey("time") ? float.Parse(nextCondDict["time"][0], CultureInfo.InvariantCulture) : 0f;
        bossHealth = nextCondDict.ContainsKey ("boss") ? float.Parse (nextCondDict ["boss"] [0], CultureInfo.InvariantCulture) : 0f;
    }

    public override void Check ()
    {
    }

    private static string WavesNames(IEnumerable<WaveData> waves)
    {
        // e.g. id 7, mission m1, stage 2, wave 3 gives "[7]m1:2-3".
        return string.Join(", ", waves.Select(w => string.Format("[{0}]{1}:{2}-{3}", w.id, w.mission, w.stage, w.wave)).ToArray());
    }

    public static void CheckAll(IEnumerable<WaveData> data)
    {

        var lastWaves = data.GroupBy(w => w.mission).SelectMany(p => p.GroupBy(w => w.stage).Select(pp => pp.OrderBy(w => w.wave).Last())).
                    Where(w => w.enemiesLeft != 0 || w.nextCond != string.Empty);

        var tiers = Singleton.data.missions.Values.Where(m => !m.IsSpecial()).Select(m => m.tier).Distinct();
        // Spawn names containing a digit expand into one id per distinct non-special mission tier
        // (name plus tier); others go through Hive.NameToId; ids already in Singleton.data.enemies
        // are dropped.
        var enemiesFromWaves = data.SelectMany(w => Util.HumanListToDict(w.spawn).Keys.SelectMany(s => s.Any(c => char.IsDigit(c)) ? tiers.Select(t => s + t) : new []{Hive.NameToId(s)}).Where(e => !Singleton.data.enemies.ContainsKey(e))).Distinct().ToList();
        var doubles = data.GroupBy(w => w.mission).SelectMany(pm => pm.GroupBy(w => w.stage).SelectMany(ps => ps.GroupBy(w => w.wave).Where(w => w.Count() > 1).SelectMany(pw => pw)));
        foreach (var w in data)
        {
        }
    }

    public Dictionary<string, int> SpawnWhom()
    {
        // Built on first call and reused, so later edits to spawn are not seen; ToDictionary
        // throws if two names map to the same id.
        return _cachedSpawnDict ?? (_cachedSpawnDict = Util.HumanListToDict(spawn).ToDictionary(p => Hive.NameToId(p.Key), p => (int)p.Value));
    }
}
