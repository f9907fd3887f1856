/*
 * Paces enemy behaviour against a looping intensity timeline and spawns enemies, hostages and
 * drones. Each frame UpdateIntensity refreshes the intensity table from the mission or current
 * wave, advances a wrapping clock to pick the current entry, prunes the cover occupancy map and
 * adds to the expected-damage total once per second. Bots call the AskFor methods, which compare
 * the share of enemies already doing an action with the share allowed by the current entry. Spawn
 * asks SelectCover for a free cover, filters spawn points by enemy kind and builds the object
 * through SubSpawn. The coversUsage and droneSpawnsUsage maps are shared by spawning, occupying
 * and freeing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class Hive : MonoBehaviourExt
{
    /// <summary>
    /// Per-spawn parameters handed to Character.Init through SubSpawn.
    /// </summary>
    public class EnemyInfo
    {
        public EnemyData data;
        public Spawn spawn; // Null for hostage
        public EnemyCover firstCover;
        public bool isInformant;

        /// <summary>
        /// Builds info for an object already placed in the scene: strips the clone postfix from its
        /// name, then picks at random one enemy entry whose models list contains that name;
        /// firstCover stays null and spawn is any Spawn found in the scene.
        /// </summary>
        public static EnemyInfo PrePlaced(GameObject obj)
        {
            EnemyInfo info = new EnemyInfo();
            string name = Util.WithoutClonePostfix(obj.name);
            var data = Singleton.data.enemies.Values.Where(e => Util.HumanListToList(e.models).Contains(name));
            info.data = Util.RandomFrom(data);
            info.spawn = Util.FindObjectOfType<Spawn>(); // found anything
            return info;
        }
    }

    /// <summary>
    /// Cover to occupant. OccupyCover writes null for a vacated cover instead of removing the key,
    /// so until the next prune the cover still counts as busy in SelectCover.
    /// </summary>
    Dictionary<Cover, Character> coversUsage = new Dictionary<Cover, Character>();
    [NonSerialized]
    public EnemyInfo lastEnemyInfo;
    /// <summary>
    /// Enemy drone spawns currently held by a drone; filled in Spawn and emptied by FreeDroneSpawn.
    /// </summary>
    Dictionary<DroneSpawn, Drone> droneSpawnsUsage = new Dictionary<DroneSpawn, Drone>();
    /// <summary>
    /// Added to every intensity share except move; set once in Init from the mission.
    /// </summary>
    int mod;
    string intensityTypes = string.Empty;
    float expectedDamage;
    float lastDamageUpdateTime;
    List<IntensityData> intensityData = new List<IntensityData>();
    public bool informantsEnabled = true;

    List<EnemyCover> _coversCache = new List<EnemyCover>(); // Used in SelectCover only to not cache memory

    #region PositionShooting
    /// <summary>
    /// Empty delegates let Start/Stop invoke these without a null check.
    /// </summary>
    public System.Action onGrenadingChanged = () => {};
    [NonSerialized]
    public Dictionary<GrenadeBeacon, CountdownTimer> grenading = new Dictionary<GrenadeBeacon, CountdownTimer>();
    public System.Action onSniperingChanged = () => {};
    [NonSerialized]
    public Dictionary<Character, CountdownTimer> snipering = new Dictionary<Character, CountdownTimer>();
    #endregion


    /// <summary>
    /// Intensity clock, accumulated from deltaTime and wrapped by the timeline length in
    /// UpdateIntensity.
    /// </summary>
    private float time { get; set; }
    private IntensityData intensity { get; set; }

    void Awake()
    {
        LogTo("Mission.Hive");
    }
    public void Init()
    {
        lastDamageUpdateTime = Time.time;

        mod = Scene.Mission.IntensityMod();

        UpdateIntensity();

        // Debug readout: for each action it shows live count, enemy total, live percentage and the
        // percentage the current intensity allows.
        Singleton.fpsCounter.debugInfo += () => {
            if (intensity == null)
                return string.Empty;
            return string.Format("time: {0:0}/{1:0}, type: '{2}'", Scene.Mission.spentTime, Scene.Mission.mission.duration, intensityTypes) + ". " +
                string.Format("intensity: {0}, moment: {1}", intensity.type, intensity.time) + "\n" +
                string.Format("damage expected: {0:0}, planned: {1:0}, real: {2:0}+{3:0}", expectedDamage, plannedDamage, realDamage, realDamageCover) + "\n" +
                string.Format("enemies: {0}, friends: {1}", Scene.Enemies.Count, Scene.Friends.Count) + "\n" +
                string.Format("mo: {0}/{1} ({2:0}%), {3:0}%", EnemiesMoving(), EnemiesAll(), 100f * EnemiesMoving() / EnemiesAll(), 100f * intensity.move / intensity.@base) + ", " +
                string.Format("sh: {0}/{1} ({2:0}%), {3:0}%", EnemiesShooting(), EnemiesAll(), 100f * EnemiesShooting() / EnemiesAll(), 100f * (intensity.shoot + mod) / intensity.@base) + ", " +
                string.Format("sn: {0}/{1} ({2:0}%), {3:0}%", EnemiesSnipering(), EnemiesAll(), 100f * EnemiesSnipering() / EnemiesAll(), 100f * (intensity.sniper + mod) / intensity.@base) + "\n" +
                string.Format("gr: {0}/{1} ({2:0}%), {3:0}%", EnemiesThrowingGrenade(), EnemiesAll(), 100f * EnemiesThrowingGrenade() / EnemiesAll(), 100f * (intensity.grenade + mod) / intensity.@base) + ", " +
                string.Format("sh-m: {0}/{1} ({2:0}%), {3:0}%", EnemiesShootOnMove(), EnemiesAll(), 100f * EnemiesShootOnMove() / EnemiesAll(), 100f * (intensity.shootOnMove + mod) / intensity.@base) + ", " +
                string.Format("dr: {0}/{1} ({2:0}%), {3:0}%", EnemiesDroning(), EnemiesAll(), 100f * EnemiesDroning() / EnemiesAll(), 100f * (intensity.drone + mod) / intensity.@base) + "\n" +
                string.Format("chars info: {0}", string.Join("\n", Scene.Chars.Select(e => Util.ToStringShort(e.transform.position) + ": " + e.GismoText()).ToArray()), Scene.Friends.Count);
        };
    }
    void Update()
    {
        UpdateIntensity();
    }
    void UpdateIntensity()
    {
        // The table is rebuilt only when Util.DoRarely lets this key through, so the per-frame
        // path below reuses the last table.
        if (Util.DoRarely(this, "intensity_change", 0.5f))
        {
            // Priority: a wave's own intensity overrides the mission's, and an empty mission value
            // falls back to "normal".
            intensityTypes = Scene.Mission.mission.intensity;

            // Apply normal if does not exist
            if (intensityTypes == string.Empty)
                intensityTypes = "normal";

            // Apply special wave's intensity if exist
            var wave = Scene.Mission.GetCurrentWave();
            if (wave != null && wave.intensity != string.Empty)
                intensityTypes = wave.intensity;

            intensityData.Clear();
            // The value is a human-readable list of types; each type's entries are sorted by time
            // and appended in list order, so the cycle length is the time of the last entry
            // appended.
            foreach (var l in Util.HumanListToList(intensityTypes))
            {
                string type = l;
                var types = Singleton.data.intensity.Values
                    .Where(i => i.type == type)
                    .OrderBy(i => i.time)
                    .ToList();
                intensityData.AddRange(types);
            }
        }

        time += Time.deltaTime;
        // Picks the first entry whose time lies past the wrapped clock. With entry times 10, 20,
        // 30 and time 35: 35 % 30 = 5, so the entry at 10 is used.
        intensity = intensityData.First(i => i.time > time % intensityData.Last().time);

        // Drop covers of characters that no longer exist
        if (coversUsage.Count(p => p.Value == null) > 0)
            coversUsage = coversUsage.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value);

        // Once per second adds to expectedDamage the mean DPS of the wave's spawn list times the
        // allowed shooter count. Example: two of an enemy with DPS 10 and one with 40 give a mean
        // of 20; with shoot 3 and mod 1 this adds 80.
        if (Time.time - lastDamageUpdateTime >= 1f)
        {
            lastDamageUpdateTime = Time.time;
            float approxDps = 0f;
            var wave = Scene.Mission.GetCurrentWave();
            if (wave != null)
            {
                float wNumPerS = intensity.shoot + mod;
                // Each enemy id is repeated by its count so the mean is weighted by how many of
                // each the wave spawns.
                var enemies = wave.SpawnWhom()
                    .SelectMany(p => Enumerable.Range(0, p.Value).Select(n => Singleton.data.enemies[p.Key]))
                    .ToList();
                float averageDps = enemies.Any() ? enemies.Select(e => Character.GetDps(e)).Average() : 0f;
                approxDps = 1f * averageDps * wNumPerS;
            }
            expectedDamage += approxDps;
        }
    }
    /// <summary>
    /// Counters feeding the AskFor checks and the debug readout; all but EnemiesDroning look only
    /// at Bot instances.
    /// </summary>
    int EnemiesMoving()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.IsChangingCover());
    }
    int EnemiesShooting()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillShoot() && !e.IsSniper());
    }
    int EnemiesSnipering()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillShoot() && e.IsSniper());
    }
    int EnemiesThrowingGrenade()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillThrowGrenade());
    }
    int EnemiesShootRocket()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillShootRocket());
    }
    int EnemiesShootOnMove()
    {
        return Scene.Enemies.OfType<Bot>().Count(e => e.WillShootOnMove());
    }
    int EnemiesDroning()
    {
        return Scene.Enemies.OfType<Drone>().Count(e => e.WillShoot());
    }
    int EnemiesAll()
    {
        return Scene.Enemies.Count;
    }



    /// <summary>
    /// Score is the range weight times the posture weight, so a zero from either makes the cover
    /// unusable. The first branch whose weight is positive wins: a Close cover whose data has close
    /// 0 falls through to the sniper and boss checks. Example: close 2 and sit 3 on a covered
    /// sitting cover give 6.
    /// </summary>
    float GetCoverSelectionProbability(EnemyCover cover, EnemyData data)
    {
        float rangeValue = 0f;
        if (cover.range == EnemyCover.Range.Close && data.close > 0f) rangeValue = data.close;
        else if (cover.range == EnemyCover.Range.Medium && data.medium > 0f) rangeValue = data.medium;
        else if (cover.range == EnemyCover.Range.Far && data.far > 0f) rangeValue = data.far;
        else if (cover.sniper && data.sniper > 0f) rangeValue = data.sniper;
        else if (cover.boss && data.boss > 0f) rangeValue = data.boss;

        float alreadyValue = 0f;
        if (cover.IsCovered() && cover.IsSittingIn() && data.sit > 0f) alreadyValue = data.sit;
        else if (cover.IsCovered() && !cover.IsSittingIn() && data.stand > 0f) alreadyValue = data.stand;
        else if (!cover.IsCovered() && cover.IsSittingIn() && data.sitUnc > 0f) alreadyValue = data.sitUnc;
        else if (!cover.IsCovered() && !cover.IsSittingIn() && data.standUnc > 0f) alreadyValue = data.standUnc;

        return alreadyValue * rangeValue;
    }
    /// <summary>
    /// On onslaught missions a free onslaught cover is chosen at random when one exists. Otherwise
    /// non-onslaught covers are scanned, and a random free cover among those tied for the best
    /// score is returned.
    /// </summary>
    protected EnemyCover SelectCover(EnemyData data)
    {
        var initialCovers = Scene.Mission.GetCovers(Mission.CoverFilter.Enemy);

        // Select cover from the onslaught list (if has no busec cover) or if exist alive bots - ignore onslaught list

        if (Scene.Mission.mission.IsOnslaught())
        {
            _coversCache.Clear();
            for (int i = 0; i < initialCovers.Count; i++)
            {
                EnemyCover cover = initialCovers[i] as EnemyCover;
                if (cover.onslaught && !coversUsage.ContainsKey(cover))
                    _coversCache.Add(cover);
            }

            if (_coversCache.Count > 0)
                return Util.RandomFrom(_coversCache);
        }


        // Select all covers and check if really want to use busy cover (they gained exist status if maximum score taken covers are all busy)

        bool gainedExistStatus = false;
        float maxScore = 0f;
        _coversCache.Clear();
        for (int i = 0; i < initialCovers.Count; i++)
        {
            EnemyCover cover = initialCovers[i] as EnemyCover;
            if (cover.onslaught)
                continue;
            float score = GetCoverSelectionProbability(cover, data);
            // Equal scores join the candidate list; a higher free score clears it. Busy covers
            // never join but set the flag when they reach the running maximum.
            if (score > 0f && score >= maxScore)
            {
                if (coversUsage.ContainsKey(cover))
                {
                    gainedExistStatus = true;
                }
                else
                {
                    // Example with covers in order free A=4, busy B=6, free C=6: A is added, B
                    // sets the flag, C beats 4 and replaces A, so C is returned.
                    if (score > maxScore)
                        _coversCache.Clear();

                    _coversCache.Add(cover);
                    maxScore = score;
                }
            }
        }

        // Max score is less than taken - do not use busy
        if (_coversCache.Count == 0 && gainedExistStatus)
            return null;

        return Util.RandomFrom(_coversCache);
    }
    /// <summary>
    /// Returns 1 when there is no scene, mission or player info; special missions use the player's
    /// story tier instead of the mission's.
    /// </summary>
    static int AutoTier()
    {
        if (!Scene.Exists() || !Scene.Mission || Scene.Mission.mission == null || !Singleton.playerInfo)
            return 1;

        var md = Scene.Mission.mission;
        return md.IsSpecial() ? Singleton.playerInfo.missions.storyTier : md.tier;
    }

    /// <summary>
    /// Forwards cover changes only when the occupant is a Human.
    /// </summary>
    public void OnCoverWasChanged(Cover cover, Cover.Change change)
    {
        if (coversUsage.ContainsKey(cover) && coversUsage[cover] != null && coversUsage[cover] is Human)
            (coversUsage[cover] as Human).OnCoverWasChanged(cover, change);
    }
    /// <summary>
    /// Picks a model by the weights in the models list and loads it from Resources; a missing
    /// prefab yields null. Init runs before parenting, and objects with no parent go under
    /// "/Spawned".
    /// </summary>
    GameObject SubSpawn(EnemyInfo info, GameObject parent, Vector3 position, Quaternion rotation)
    {
        string model = Util.RandomByWeights(Util.HumanListToDict(info.data.models));
        GameObject prefab = Resources.Load(model) as GameObject;
        if (prefab == null)
            return null;

        GameObject obj = GameObjectCache.Instantiate(prefab, position, rotation);
        obj.GetComponent<Character>().Init(info);
        Util.SetParent(obj, parent ? parent : Util.FindOrCreate("/Spawned"));
        return obj;
    }

    public void StartSnipering(Character c, float time)
    {
        snipering[c] = new CountdownTimer(time);
        onSniperingChanged();
    }
    public void StopSnipering(Character c)
    {
        snipering.Remove(c);
        onSniperingChanged();
    }
    public void StartGrenading(GrenadeBeacon g, float time)
    {
        grenading[g] = new CountdownTimer(time);
        onGrenadingChanged();
    }
    public void StopGrenading(GrenadeBeacon g)
    {
        grenading.Remove(g);
        onGrenadingChanged();
    }

    /// <summary>
    /// Returns null for an unknown id, when a non-drone, non-chicken enemy finds no free cover, or
    /// when the prefab is missing. The chosen cover is only passed on as firstCover; it is not
    /// recorded in coversUsage here.
    /// </summary>
    public GameObject Spawn(string what, GameObject parent, Action<EnemyInfo> preProcess, Action<Character> postProcess)
    {
        if (!Singleton.data.enemies.ContainsKey(what)) return null;

        EnemyData data = Singleton.data.enemies[what];

        // Intensity logic
        bool isDrone = data.HasMod("drone");
        bool isChicken = data.HasMod("chicken");
        bool isInformant = true;
        EnemyCover cover = null;
        if (!isDrone && !isChicken)
        {
            cover = SelectCover(data);
            if (!cover) return null;
        }

        // Spawn: specific position or random one?
        Spawn spawn = (cover != null) ? cover.specificSpawn : null;
        if (spawn == null)
        {
            var pendingSpawns = Scene.Mission.GetSpawns()
                .Where(s => s.covers.Count == 0);
            if (Scene.Mission.mission.IsOnslaught())
            {
                pendingSpawns = pendingSpawns.Where(s => s.onslaught == true);
            }
            else if (isChicken)
            {
                pendingSpawns = pendingSpawns.Where(s => s.chicken == true);
            }
            else if (isDrone)
            {
                // Drones whose data name contains "friend" are player-side and look for
                // PlayerDroneSpawn points; others take a free EnemyDroneSpawn.
                isInformant = !data.name.Contains("friend");

                bool dronesDoFound = false;
                // 1. Search for already created drone spawn
                if (isInformant && pendingSpawns.Any(s => s is EnemyDroneSpawn && !droneSpawnsUsage.ContainsKey(s as EnemyDroneSpawn)))
                {
                    pendingSpawns = pendingSpawns.Where(s => s is EnemyDroneSpawn && !droneSpawnsUsage.ContainsKey(s as EnemyDroneSpawn));
                    dronesDoFound = true;
                }
                else if (!isInformant && pendingSpawns.Any(s => s is PlayerDroneSpawn))
                {
                    pendingSpawns = pendingSpawns.Where(s => s is PlayerDroneSpawn);
                    dronesDoFound = true;
                }

                // 3. Search for common for drone spawn
                if (!dronesDoFound)
                    pendingSpawns = pendingSpawns.Where(s => s.drone);
            }
            else
            {
                bool jumpFound = false;
                // Jumpers use jump spawns only when the "jump" chance succeeds and such a spawn
                // exists; otherwise they use ordinary spawns.
                if (data.HasMod("jump") && Util.Chance(data.GetParam("jump", 0, 100)))
                {
                    if (pendingSpawns.Any(s => s.jump))
                    {
                        pendingSpawns = pendingSpawns.Where(s => s.jump);
                        jumpFound = true;
                    }
                }
                if (!jumpFound)
                {
                    // Ordinary spawns exclude every special kind, including any DroneSpawn
                    // subtype.
                    pendingSpawns = pendingSpawns.Where(s => !s.jump && !s.drone && !s.onslaught && !s.chicken && !(s is DroneSpawn));
                }
            }
            spawn = Util.RandomFrom(pendingSpawns);
        }
        Vector3 point = spawn.transform.position;
        // The point is adjusted in place before instantiation, while rotation comes from the spawn
        // itself.
        Util.SamplePosition(ref point);

        var info = new EnemyInfo()
        {
            data = data, spawn = spawn, firstCover = cover,
        };

        // preProcess may change the info before Character.Init sees it in SubSpawn.
        if (preProcess != null)
            preProcess(info);

        // Spawn
        GameObject ret = SubSpawn(info, parent, point, spawn.transform.rotation);
        if (ret == null)
            return null;
        Character result = ret.GetComponent<Character>();

        // Recording the spawn keeps the next enemy drone off it until FreeDroneSpawn is called.
        if (isDrone && result is Drone && spawn != null && spawn is DroneSpawn)
        {
            droneSpawnsUsage.Add(spawn as DroneSpawn, result as Drone);
        }

        // A precached color is preferred, else one is drawn by weight. Its material replaces
        // skinned meshes on the default and hitable layers, and meshes on TransparentFX get the
        // fixed eyes material.
        if (data.colors != string.Empty)
        {
            ColorData color = Scene.inst.TryGetPrecachedColor(data);
            if (color == null)
            {
                string colorId = Util.RandomByWeights(Util.HumanListToDict(data.colors));
                color = Singleton.data.colors[colorId];
            }
            if (color.material != string.Empty)
            {
                Singleton.visual.ChangeMaterials<SkinnedMeshRenderer>(ret, (1 << Const.LayerDefault | 1 << Const.LayerHitable | 1 << Const.LayerSubHitable), color.material);
                Singleton.visual.ChangeMaterials<SkinnedMeshRenderer>(ret, (1 << Const.LayerTransparentFX), "EM_208_Eyes");
            }
        }

        if (postProcess != null)
            postProcess(ret.GetComponent<Character>());

        return ret;
    }
    /// <summary>
    /// Hostages get no cover and no spawn, which is why EnemyInfo.spawn can be null.
    /// </summary>
    public GameObject SpawnHostage(string what, SpawnHostage pos, GameObject parent)
    {
        EnemyData data;
        if (!Singleton.data.enemies.TryGetValue(what, out data))
            return null;

        var info = new EnemyInfo()
        {
            data = data
        };

        return SubSpawn(info, parent, pos.transform.position, pos.transform.rotation);
    }
    public GameObject SpawnPlayerDrone(string droneDataId, PlayerDroneSpawn spawn, GameObject parent)
    {
        EnemyData data;
        if (!Singleton.data.enemies.TryGetValue(droneDataId, out data))
            return null;

        var info = new EnemyInfo()
        {
            data = data, spawn = spawn
        };

        return SubSpawn(info, parent, spawn.transform.position, spawn.transform.rotation);
    }

    /// <summary>
    /// Damage totals written by other code; the planned and real values appear in the debug
    /// readout.
    /// </summary>
    [NonSerialized]
    public float plannedDamage;
    [NonSerialized]
    public float realDamage;
    [NonSerialized]
    public float realDamageCover;
    [NonSerialized]
    public float dealtDamage;
    [NonSerialized]
    public float dealtDamageCover;

    /// <summary>
    /// Unlike AskForCover this ignores the move quota: a given cover is taken as is, and a null one
    /// is replaced by SelectCover's choice.
    /// </summary>
    public Cover DemandCover(Bot bot, EnemyCover cover)
    {
        if (cover == null)
        {
            cover = SelectCover(bot.data);
            if (cover == null)
                return null;
        }

        OccupyCover(bot, cover);

        return cover;
    }
    public Cover AskForCover(Bot bot)
    {
        // Only lets a bot move while the moving share is below move / base; mod is not added here.
        bool wanna = (float)EnemiesMoving() / (float)EnemiesAll() < (float)intensity.move / (float)intensity.@base;
        if (!wanna)
            return null;

        Cover result = SelectCover(bot.data);
        if (result == null)
            return null;

        OccupyCover(bot, result);

        return result;
    }
    /// <summary>
    /// Marks the bot's current cover vacant by writing null before claiming the new one, so a bot
    /// holds at most one entry.
    /// </summary>
    void OccupyCover(Bot bot, Cover cover)
    {
        Cover tookCover = bot.GetCover();

        // Free previously taken cover
        if (tookCover != null)
            coversUsage[tookCover] = null;

        // Take it
        coversUsage[cover] = bot;
    }
    /// <summary>
    /// Each check allows the action while the share of enemies already doing it is below (value +
    /// mod) / base. Example: 2 of 10 shooting, shoot 3, mod 1, base 10 gives 0.2 &lt; 0.4, so yes.
    /// With no enemies the left side is NaN and the answer is no.
    /// </summary>
    public bool AskForShooting(Character character)
    {
        return (float)EnemiesShooting() / (float)EnemiesAll() < (float)(intensity.shoot + mod) / (float)intensity.@base;
    }
    public bool AskForSnipering(Character character)
    {
        return (float)EnemiesSnipering() / (float)EnemiesAll() < (float)(intensity.sniper + mod) / (float)intensity.@base;
    }
    public bool AskForThrowingGrenade(Character character)
    {
        return (float)EnemiesThrowingGrenade() / (float)EnemiesAll() < (float)(intensity.grenade + mod) / (float)intensity.@base;
    }
    public bool AskForShootRocket(Character character)
    {
        return (float)EnemiesShootRocket() / (float)EnemiesAll() < (float)(intensity.rocket + mod) / (float)intensity.@base;
    }
    public bool AskForShootOnMove(Character character)
    {
        return (float)EnemiesShootOnMove() / (float)EnemiesAll() < (float)(intensity.shootOnMove + mod) / (float)intensity.@base;
    }
    public bool AskForDroning(Character character)
    {
        return (float)EnemiesDroning() / (float)EnemiesAll() < (float)(intensity.drone + mod) / (float)intensity.@base;
    }


    /// <summary>
    /// Strips all digits: "soldier2" gives "soldier".
    /// </summary>
    public static string ParseName(string what)
    {
        return new string(what.Where(c => !Char.IsDigit(c)).ToArray());
    }
    public static int ParseTier(string what)
    {
        // Joins every digit in the string, so "a1b2" gives 12; a string without digits uses
        // AutoTier.
        return what.Any(c => Char.IsDigit(c)) ? Convert.ToInt32(new string(what.Where(c => Char.IsDigit(c)).ToArray())) : AutoTier();
    }
    /// <summary>
    /// Rebuilds an id as name plus tier, filling in the automatic tier when none is written.
    /// </summary>
    public static string NameToId(string what)
    {
        return ParseName(what) + ParseTier(what);
    }

    /// <summary>
    /// Enemies aim at a random friendly drone when any exist, else at the player. Friends pick a
    /// random enemy, or null when none remain. The character's hash code is passed to
    /// Util.RandomFrom.
    /// </summary>
    public static Character GetTarget(Character ch)
    {
        if (ch.IsEnemy())
        {
            var drones = Scene.FriendDrones;
            if (drones.Any())
                return Util.RandomFrom(drones, ch.GetHashCode());
            else
                return Scene.Player;
        }
        else
        {
            var chars = Scene.Enemies;
            return chars.Any() ? Util.RandomFrom(chars, ch.GetHashCode()) : null;
        }
    }
    /// <summary>
    /// Ignores null so callers may pass a drone's possibly missing spawn.
    /// </summary>
    public void FreeDroneSpawn(DroneSpawn spawn) 
    {
        if (spawn != null) droneSpawnsUsage.Remove(spawn); 
    }
}
