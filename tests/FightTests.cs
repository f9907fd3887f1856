using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The fight: a level is a scene, which is not written, so each test builds the few objects a level
/// would hold (the player's cover, an enemy cover, a spawn, the mission) and the rigs of the models
/// (bones, hand dummies, colliders) that a scene's prefabs would bring. The animator has no
/// controller here: where the game waits for an animation, the test plays the state as the
/// controller would.
/// </summary>
public class FightTests
{
    static GameObject Child(GameObject parent, string name, Vector3 local)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = local;
        return g;
    }

    // A humanoid's rig: body capsule, a head above it, the bones and dummies the scripts look for.
    // The aim dummies point their up axis along the aim, as the model's do.
    static T Rig<T>(GameObject g) where T : Character
    {
        g.layer = Const.LayerHitable;
        var body = g.AddComponent<CapsuleCollider>();
        body.center = Vector3.up * 0.8f;
        body.height = 1.6f;
        g.AddComponent<Animator>();
        foreach (var bone in new[] { "spine_Bone", "chest_Bone", "weapon1", "magazine1", "R_hand_Bone" })
            Child(g, bone, Vector3.up * 1.4f);
        foreach (var dummy in new[] { "aim1", "aim2" })
            Child(g, dummy, Vector3.up * 1.4f).transform.localRotation = Quaternion.Euler(90, 0, 0);
        var head = Child(g, "head", Vector3.up * 1.75f);
        head.layer = Const.LayerHitable;
        head.AddComponent<SphereCollider>().radius = 0.15f;
        var character = g.AddComponent<T>();
        character.headBone = head.transform;
        return character;
    }

    // Built switched off, so that the rig is complete when the scripts wake.
    static T Build<T>(string name, Vector3 position) where T : Character
    {
        var g = new GameObject(name);
        g.SetActive(false);
        g.transform.position = position;
        var character = Rig<T>(g);
        g.SetActive(true);
        return character;
    }

    static T MakeCover<T>(Vector3 position, Vector3 forward) where T : Cover
    {
        var g = new GameObject(typeof(T).Name);
        g.transform.position = position;
        g.transform.rotation = Quaternion.LookRotation(forward);
        var cover = g.AddComponent<T>();
        cover.inside = Child(g, "inside", Vector3.zero).transform;
        cover.outside = Child(g, "outside", new Vector3(0.5f, 0f, 0.3f)).transform;
        return cover;
    }

    // The prefabs the game loads itself get what its scripts look for: the weapon models their
    // hand, magazine and barrel dummies, the rocket its nozzle and flight curves, the trooper and
    // the rocketeer their rigs.
    static void DressPrefabs()
    {
        foreach (var weapon in Singleton.data.weapons.Values)
        {
            var model = (GameObject)Resources.Load(weapon.modelPath);
            if (model.transform.Find("weapon1"))
                continue;
            Child(Child(model, "weapon1", Vector3.zero), "barrel1", Vector3.forward * 0.5f);
            Child(model, "magazine1", Vector3.zero);
        }

        var rocket = (GameObject)Resources.Load("Weapons/Rocket");
        if (!rocket.GetComponent<Rocket>())
        {
            Child(rocket, "Nozzle", Vector3.zero);
            var script = rocket.AddComponent<Rocket>();
            script.randomRatioFromTime = new AnimationCurve(new Keyframe(0, 0));
            script.rotationSpeedFromTime = new AnimationCurve(new Keyframe(0, 360));
        }

        foreach (var path in new[] { "Enemies/Trooper", "Enemies/Rocketeer" })
        {
            var enemy = (GameObject)Resources.Load(path);
            if (!enemy.GetComponent<Bot>())
                Rig<Bot>(enemy);
        }
    }

    Player player;
    Cover enemyCover;

    // The level: the player's cover facing the enemy cover ten meters away, a spawn behind it, the
    // mission (which makes the task of these and runs its waves), and the player. Nothing has
    // started yet; what is placed before the mission takes its cover first.
    void Level(string missionId, Action place = null)
    {
        TestGame.StartPastTutorial();
        DressPrefabs();
        Assert.True(Singleton.game.TryGoToGameLevel(Singleton.data.missions[missionId], Mission.Difficulty.Normal));
        Engine.Frames(3);

        MakeCover<PlayerCover>(Vector3.zero, Vector3.forward).missionStartsHere = true;
        enemyCover = MakeCover<EnemyCover>(new Vector3(0, 0, 10), -Vector3.forward);
        new GameObject("Spawn").AddComponent<Spawn>().transform.position = new Vector3(3, 0, 16);
        place?.Invoke();
        new GameObject("Mission").AddComponent<Mission>();
        player = Build<Player>("Player", Vector3.zero);
    }

    // Frames until the condition holds, the camera (the player's sight) kept on the point.
    void Run(Func<bool> until, Func<Vector3> aimAt = null, Action eachFrame = null, int limit = 900)
    {
        for (int i = 0; i < limit && !until(); i++)
        {
            if (aimAt != null)
            {
                Scene.Camera.transform.position = player.transform.position + new Vector3(0.3f, 1.6f, 0f);
                Scene.Camera.transform.LookAt(aimAt());
            }
            Engine.Frame();
            eachFrame?.Invoke();
        }
        Assert.True(until());
    }

    // What the animator controller would play: the state on the layers the game watches.
    static void Animate(Character character, string state)
    {
        var animator = character.GetComponent<Animator>();
        animator.Play(state, 0);
        animator.Play(state, 1);
    }

    GameObject FireButton { get { return GameObject.Find("Singleton/UI/HudScreen(Clone)/Buttons/Fire"); } }

    // The player holds fire and comes out of cover.
    void HoldFire(Func<Vector3> aimAt)
    {
        FireButton.SendMessage("OnPress", true);
        Run(() => player.IsCoveringOut(), aimAt);
        Animate(player, "CoveredOut");
        Run(() => player.IsCoveredOut(), aimAt);
    }

    [Fact]
    public void PlayersShotsHitTheEnemyOnlyOutOfCoverAndKillIt()
    {
        Level("training1");
        Bot enemy = null;
        Run(() => (enemy = UnityEngine.Object.FindObjectOfType<Bot>()) && enemy.IsCoveredIn());

        int shotsAtCovered = 0;
        player.onWeaponShot += c => shotsAtCovered += enemy.IsInCover() ? 1 : 0;
        HoldFire(() => enemy.Center());
        Run(() => enemy.health < enemy.healthTotal, () => enemy.Center(),
            () => Assert.True(!enemy.IsInCover() || enemy.health == enemy.healthTotal));

        Assert.True(shotsAtCovered > 0);
        Assert.Equal(enemy.healthTotal - player.inventory.weapon.damageToHumans, enemy.health);
        Assert.Same(player, enemy.lastDamageInfo.source);

        Run(() => !enemy.IsAlive(), () => enemy.Center());
        Assert.IsType<Character.Dying>(enemy.state);
        Assert.Equal(0, enemy.health);
        Run(() => enemy.state is Character.Dead);
    }

    [Fact]
    public void HeadHitTakesTheCriticalMultiplier()
    {
        TestGame.Start();
        var target = Build<Character>("Target", Vector3.zero);
        target.Init(null);
        Func<GameObject, HitInfo> hit = part => new HitInfo(10, DamageInfo.Type.Bullet, WeaponData.AmmoType.Jacketed, null, Vector3.forward,
            0, 0, 0, 2.5f, part.transform.position, part, 0, 0.09f);

        var body = hit(target.gameObject);
        target.OnDamage(body);
        var head = hit(target.headBone.gameObject);
        target.OnDamage(head);

        Assert.Equal(DamageInfo.HitZone.Default, body.hitZone);
        Assert.Equal(DamageInfo.HitZone.Head, head.hitZone);
        Assert.Equal(25, head.actualDamage);
        Assert.Equal(target.healthTotal - 10 - 25, target.health);
    }

    // A scan finds a walking robot's weak spot: a hit there takes the scan's modifier and counts for
    // the mission summary's weak-spot row.
    [Fact]
    public void ScannedWeakSpotHitCountsForTheMission()
    {
        TestGame.Start();
        var robot = new GameObject("Chicken");
        var weakSpot = new GameObject("WeakSpot").AddComponent<BoxCollider>();
        weakSpot.transform.SetParent(robot.transform, false);
        var chicken = robot.AddComponent<Chicken>();
        chicken.Init(null);
        chicken.Scan(2, false);

        chicken.OnDamage(new HitInfo(10, DamageInfo.Type.Bullet, WeaponData.AmmoType.Jacketed, null, Vector3.forward,
            0, 0, 0, 1, weakSpot.transform.position, robot, 0, 0.09f));

        Assert.Equal(chicken.healthTotal - 20, chicken.health);
        Assert.Equal(1, Singleton.statistics.missionStatistics.weakSpotHits);
    }

    [Fact]
    public void ExplosionFallsOffFromTheInnerRadiusToTheEdge()
    {
        Level("training1");
        // Centers at 0.5, 3 and 6 meters from the blast.
        var blast = new Vector3(50, 0.8f, 0);
        var near = Build<Character>("Near", blast + new Vector3(0, -0.8f, 0.5f));
        var middle = Build<Character>("Middle", blast + new Vector3(0, -0.8f, 3f));
        var far = Build<Character>("Far", blast + new Vector3(0, -0.8f, 6f));
        foreach (var c in new[] { near, middle, far })
            c.Init(null);
        Engine.Frame();

        Util.ExplosionDealsDamage(80, 20, 0, blast, 5, 1, null, null, 10, c => true);

        Assert.Equal(near.healthTotal - 80, near.health);
        Assert.Equal(middle.healthTotal - 50, middle.health, 3);
        Assert.Equal(far.healthTotal, far.health);
        Assert.IsType<ExplosionInfo>(middle.lastDamageInfo);
    }

    [Fact]
    public void EmptyClipSendsThePlayerBackToReloadInCover()
    {
        Level("training1");
        var data = Singleton.data.weapons["smg_hornet"];
        data.ammoClipBase = 5;
        data.maxAmmoBase = 20;
        Bot enemy = null;
        Run(() => (enemy = UnityEngine.Object.FindObjectOfType<Bot>()) && enemy.IsCoveredIn());
        var weapon = player.inventory.weapon;

        HoldFire(() => enemy.Center());
        Run(() => player.IsCoveringIn(), () => enemy.Center());
        Assert.Equal(0, weapon.GetAmmoInClip());
        Animate(player, "CoveredIn");
        FireButton.SendMessage("OnPress", false);
        Run(() => player.IsReloading());

        HoldFire(() => enemy.Center());
        Assert.False(player.IsReloading());
        Assert.Equal(5, weapon.GetAmmoInClip());
        Assert.Equal(15, weapon.GetAmmoInBackpack());
    }

    [Fact]
    public void LaunchersRocketsFlyToTheAimedPointAndExplode()
    {
        Bot rocketeer = null;
        Level("story1", () =>
        {
            rocketeer = Build<Bot>("Rocketeer", new Vector3(0, 0, 12));
            rocketeer.Init(new Hive.EnemyInfo { data = Singleton.data.enemies["rocketeer2"], firstCover = (EnemyCover)enemyCover });
        });
        Run(() => player.IsCoveredIn());
        Vector3 aimed = player.Center();

        Run(() => player.health < player.healthTotal);
        var blast = Assert.IsType<ExplosionInfo>(player.lastDamageInfo);
        Assert.Same(rocketeer, blast.source);
        Assert.True((blast.epicenter - aimed).magnitude < 1f);
    }

    [Fact]
    public void ShotBarrelExplodesAndHurtsThoseNearIt()
    {
        Level("training1");
        var barrel = new GameObject("Barrel");
        barrel.transform.position = new Vector3(1, 0, 10);
        barrel.AddComponent<BoxCollider>().center = Vector3.up * 0.5f;
        var destructible = barrel.AddComponent<DestructibleBarrel>();
        Bot enemy = null;
        Run(() => (enemy = UnityEngine.Object.FindObjectOfType<Bot>()) && enemy.IsCoveredIn());

        HoldFire(() => destructible.center);
        Run(() => destructible.IsDestroyed(), () => destructible.center);

        Assert.IsType<ExplosionInfo>(enemy.lastDamageInfo);
        Assert.Same(player, enemy.lastDamageInfo.source);
        Assert.True(enemy.health < enemy.healthTotal);
        Assert.Equal(player.healthTotal, player.health);
    }
}
