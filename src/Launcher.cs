using UnityEngine;
using System.Linq;
using Zenmetor.SoundManager;

/// <summary>
/// Class representing a weapon that launches colliding and exploding bullets
/// </summary>
public class Launcher : Weapon {
    /// <summary>
    /// Spaces queued launches apart; while it runs no new rocket is fired.
    /// </summary>
    CountdownTimer launchTimer = new CountdownTimer();

    /// <summary>
    /// Gets the launcher weapon data
    /// </summary>
    public LauncherData data { get { return (weaponData as LauncherData); } }

    /// <summary>
    /// Gets or sets the number of launches in a queue that we need to proceed
    /// </summary>
    public int launches { get; set; }

    /// <summary>
    /// Gets or sets the general damage modifier
    /// </summary>
    public float damageMod { get; set; }

    /// <summary>
    /// Initializes this weapon from the specified setup
    /// </summary>
    /// <param name="data">Weapon setup</param>
    public override Weapon Init(WeaponData data) {
        // Init the damage modifier
        damageMod = 1f;

        // Init the base
        base.Init(data);
        return this;
    }

    /// <summary>
    /// Behavioral physics and game logic update callback
    /// </summary>
    protected override void Update() {
        // WHILE FOREVER
        while (true) {
            // If there are no launches anymore, or the previous invervals have not been passed or the launcher owner is dead
            if (launches == 0 || launchTimer.IsRunning() || !(owner as Character).IsAlive()) {
                // Break the loop
                break;
            }

            // Set a random interval for the next launch
            launchTimer.Run(Util.ApplyRandomness(0.5f, 0.8f));

            // Count down the number of launches
            launches--;

            // Get the muzzle transform
            Transform muzzle = owner.GetMuzzle(this, 0);

            // If the data explicitly states the sound to play while shooting
            if (weaponData.shotSound.Length > 0) {
                // Play it
                Scene.EffectsManager.PlayCachedSound(weaponData.shotSound, muzzle.position);
            }

            // Let us create a game object containing projectile
            GameObject projectile = Instantiate(Util.LoadFromResourcesOrBundles("Assets/Weapons/Models/Bundles", data.modelPath), muzzle.position, muzzle.rotation) as GameObject;
            Vector3 fwd = projectile.transform.forward;
            // Tilts the launch direction by 1.5 times a randomly spun up vector so rockets fan out
            // up to 60 degrees around the barrel axis.
            projectile.transform.forward = fwd + 1.5f * (Quaternion.AngleAxis(Util.Range(-60.0f, 60.0f), fwd) * projectile.transform.up);

            Rocket rocket = projectile.GetComponent<Rocket>();
            rocket.source = owner as Character;
            rocket.data = data;
            // The target point is captured once, so rockets fly to where the owner aimed at launch
            // time, not to a moving target.
            Vector3 targetPos = owner.ShootingTo();
            rocket.target = () => targetPos;
            rocket.damage = rocket.data.damage * damageMod;
        }

        // Update the base
        base.Update();
    }
}
