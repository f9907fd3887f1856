using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The fight: a level is a scene, which is not written, so each test builds what a level would
/// hold (TestLevel) and the mission makes the player from the suit's model; the enemies come from
/// the models the game loads. The animator has no controller here: where the game waits for an
/// animation, the test plays the state as the controller would.
/// </summary>
public class FightTests
{
    Player player;

    // A trooper as the hive makes one from its model, standing at the position.
    static Bot Trooper(Vector3 position)
    {
        var model = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Enemies/Trooper"), position, Quaternion.identity);
        var trooper = model.GetComponent<Bot>();
        trooper.Init(new Hive.EnemyInfo { data = Singleton.data.enemies["grunt1"] });
        return trooper;
    }

    // The mission's level, loaded and started, with the player in it.
    void Level(string missionId)
    {
        TestGame.StartPastTutorial();
        Assert.True(Singleton.game.TryGoToGameLevel(Singleton.data.missions[missionId], Mission.Difficulty.Normal));
        Engine.Frames(3);
        TestLevel.Build();
        Engine.Frame();
        player = Scene.Player;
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

        int shotsAtCovered = 0, shotsOfFallen = 0;
        player.onWeaponShot += c => shotsAtCovered += enemy.IsInCover() ? 1 : 0;
        HoldFire(() => enemy.Center());
        Run(() => enemy.health < enemy.healthTotal, () => enemy.Center(),
            () => Assert.True(!enemy.IsInCover() || enemy.health == enemy.healthTotal));

        Assert.True(shotsAtCovered > 0);
        Assert.Equal(enemy.healthTotal - player.inventory.weapon.damageToHumans, enemy.health);
        Assert.Same(player, enemy.lastDamageInfo.source);

        // It falls in the middle of its burst, and its weapon fires no more.
        FireButton.SendMessage("OnPress", false);
        Run(() => enemy.IsActuallyShooting(enemy.inventory.weapon), () => enemy.Center());
        enemy.OnDamage(new HitInfo(enemy.health, DamageInfo.Type.Bullet, WeaponData.AmmoType.Jacketed, player, Vector3.forward,
            0, 0, 0, 1, enemy.Center(), enemy.gameObject, 0, 0.09f));
        enemy.onWeaponShot += c => shotsOfFallen++;
        Run(() => !enemy.IsAlive(), () => enemy.Center());
        Assert.IsType<Character.Dying>(enemy.state);
        Assert.Equal(0, enemy.health);
        Run(() => enemy.state is Character.Dead);
        Assert.Equal(0, shotsOfFallen);
    }

    [Fact]
    public void HeadHitTakesTheCriticalMultiplier()
    {
        TestGame.Start();
        var target = Trooper(Vector3.zero);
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

    // The HUD's scan marks an attack drone's weak spot; the player's round aimed at its frame takes
    // the scan's modifier and counts for the mission summary's weak-spot row.
    [Fact]
    public void ScannedWeakSpotHitCountsForTheMission()
    {
        Level("training1");
        var drone = Scene.Hive.Spawn("drone1", null, null, null).GetComponent<Drone>();
        Run(() => player.IsCoveredIn());
        GameObject.Find("Singleton/UI/HudScreen(Clone)/Buttons/Scan").SendMessage("OnClick");
        Run(() => drone.IsScanned());
        var weakSpot = drone.GetWeakSpot();
        Assert.Same(weakSpot, UnityEngine.Object.FindObjectOfType<HudWeakSpot>().targetCollider);

        HoldFire(() => weakSpot.bounds.center);
        Run(() => drone.health < drone.healthTotal, () => weakSpot.bounds.center);
        Assert.Equal(1, Singleton.statistics.missionStatistics.weakSpotHits);
    }

    [Fact]
    public void ExplosionFallsOffFromTheInnerRadiusToTheEdge()
    {
        Level("training1");
        // Centers at about 0.5, 3 and 6 meters from the blast (the troopers are on their way to
        // cover), the middle one's damage going down from 80 at 1 meter to 20 at 5.
        var blast = new Vector3(50, 0.8f, 0);
        var near = Trooper(blast + new Vector3(0, -0.8f, 0.5f));
        var middle = Trooper(blast + new Vector3(0, -0.8f, 3f));
        var far = Trooper(blast + new Vector3(0, -0.8f, 6f));
        Engine.Frame();
        float distance = (middle.Center() - blast).magnitude;
        Assert.InRange(distance, 2.8f, 3.2f);

        Util.ExplosionDealsDamage(80, 20, 0, blast, 5, 1, null, null, 10, c => true);

        Assert.Equal(near.healthTotal - 80, near.health);
        Assert.Equal(middle.healthTotal - (80 - 60 * (distance - 1) / 4), middle.health, 3);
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

    // Held fire overheats the weapon after the shop's overheat time; it fires again once cooled, fire still held.
    [Fact]
    public void HeldFireOverheatsTheWeaponWhichFiresAgainOnceCooled()
    {
        Level("training1");
        Run(() => player.IsCoveredIn());
        var weapon = player.inventory.weapon;
        int shots = 0;
        player.onWeaponShot += c => shots++;
        Func<Vector3> ahead = () => player.transform.position + new Vector3(0, 1.6f, 30);

        HoldFire(ahead);
        Run(() => shots > 0, ahead);
        float start = Time.time;
        Run(() => !weapon.CanShoot(), ahead);
        Assert.Equal(Singleton.shopData.GetWeaponShopItemByWeapon(weapon.weaponData.id).overheatTime, Time.time - start, 0.5f);

        int fired = shots;
        Run(() => weapon.CanShoot(), ahead, () => Assert.Equal(fired, shots));
        Run(() => shots > fired, ahead);
    }

    [Fact]
    public void LaunchersRocketsFlyToTheAimedPointAndExplode()
    {
        Level("story1");
        var rocketeer = Scene.Hive.Spawn("rocketeer2", null, null, null).GetComponent<Bot>();
        Run(() => player.IsCoveredIn());
        Vector3 aimed = player.Center();

        Run(() => player.lastDamageInfo is ExplosionInfo);
        var blast = (ExplosionInfo)player.lastDamageInfo;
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
        Assert.False(player.lastDamageInfo is ExplosionInfo);
    }

    // A finger taps the screen where the world point shows, as the UI library hands the tap to the HUD.
    static void TapScreenAt(Vector3 world)
    {
        UICamera.currentTouch.pos = Scene.Camera.camera.WorldToScreenPoint(world);
        GameObject.Find("Singleton/UI/HudScreen(Clone)/PointShooting").SendMessage("OnClick");
    }

    // Focus mode: a tap on the sky marks nothing, a tap on the far enemy's head marks it, and only
    // that enemy takes the round (the weapon's damage times the modifier of 3), not the nearest one.
    [Fact]
    public void PointShootingHitsTheTappedEnemyOnly()
    {
        Level("training1");
        Run(() => Scene.Enemies.Count == 4 && Scene.Enemies.All(e => ((Bot)e).IsInCoverAny()) && player.IsCoveredIn());
        var byDistance = Scene.Enemies.OrderBy(e => (e.transform.position - player.transform.position).sqrMagnitude).ToList();
        Character nearest = byDistance.First(), tapped = byDistance.Last();

        GameObject.Find("Singleton/UI/HudScreen(Clone)/Buttons/PointShooting").SendMessage("OnClick");
        Assert.True(Singleton.nui.hud.IsPlayerShootingWithPointShooting());
        TapScreenAt(tapped.headBone.position + Vector3.up * 5);
        Assert.Null(Singleton.nui.hud.GetCurrentShootingPoint());
        TapScreenAt(tapped.headBone.position);
        Assert.Same(tapped, Singleton.nui.hud.GetCurrentShootingPoint().target);

        Run(() => !Singleton.nui.hud.IsPlayerShootingWithPointShooting());
        Assert.Same(player, tapped.lastDamageInfo.source);
        Assert.Equal(tapped.healthTotal - player.inventory.weapon.damageToHumans * 3, tapped.health, 3);
        Assert.Equal(nearest.healthTotal, nearest.health);
    }
}
