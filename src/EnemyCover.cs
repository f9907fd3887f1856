using System;
using UnityEngine;

/// <summary>
/// A cover the Hive gives enemies: its range from the player and the kinds of enemy it is meant for
/// decide who takes it. A cover may also say where a robot stands at it (robots are too big to hide):
/// a copy of it so changed is made for the stages that bring robots.
/// </summary>
public class EnemyCover : Cover
{
    public enum Range { Close, Medium, Far }

    public Range range = Range.Medium;
    public bool onslaught;
    public bool sniper;
    public bool boss;
    // Where an enemy for this cover spawns; none means any free spawn.
    public Spawn specificSpawn;
    public Transform robotInside;
    public Transform robotOutside;

    // What turns a copy of this cover into a robot's place: it stands at robotInside, aims from
    // robotOutside, in the open. Null for a cover without a robot place.
    public Action<EnemyCover> ModificationsForRobot()
    {
        if (!robotInside)
            return null;

        return cover =>
        {
            cover.inside = cover.robotInside;
            if (cover.robotOutside)
                cover.outside = cover.robotOutside;
            cover.covered = false;
            cover.sittingIn = false;
            cover.sittingOut = false;
        };
    }

    // Makes a copy of the cover beside it (sharing its places, not its parts), changes it with
    // modify and adds it to the covers of its task.
    public EnemyCover CloneAndModify(bool active, Action<EnemyCover> modify)
    {
        GameObject copy = new GameObject(name + "(Clone)");
        copy.transform.parent = transform.parent;
        copy.transform.position = transform.position;
        copy.transform.rotation = transform.rotation;

        EnemyCover clone = copy.AddComponent<EnemyCover>();
        clone.inside = inside;
        clone.outside = outside;
        clone.side = side;
        clone.covered = covered;
        clone.sittingIn = sittingIn;
        clone.sittingOut = sittingOut;
        clone.range = range;
        clone.onslaught = onslaught;
        clone.sniper = sniper;
        clone.boss = boss;
        clone.specificSpawn = specificSpawn;
        clone.robotInside = robotInside;
        clone.robotOutside = robotOutside;

        modify(clone);
        copy.SetActive(active);

        Task task = Util.FindComponentUpwards<Task>(gameObject);
        if (task)
        {
            task.GetAllCovers().Add(clone);
            task.GetEnemyCovers().Add(clone);
        }
        return clone;
    }
}
