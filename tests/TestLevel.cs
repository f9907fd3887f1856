using UnityEngine;

/// <summary>
/// What a mission's level holds, as its scene would, built when the level has loaded: under the
/// Mission, a task a stage, each with the player's cover, enemy covers facing it (a close one ten
/// meters ahead, two at medium range, one of them for a boss, and a far one for a sniper), a spawn
/// behind them, a spawn for drones with the place they hover at, and the KillEnemies that plays the stage's waves. The mission
/// makes the player from the equipped suit.
/// </summary>
static class TestLevel
{
    static Transform Child(GameObject parent, string name, Vector3 local)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent.transform, false);
        g.transform.localPosition = local;
        return g.transform;
    }

    static T Cover<T>(GameObject task, Vector3 position, Vector3 forward) where T : Cover
    {
        var g = Child(task, typeof(T).Name, position).gameObject;
        g.transform.rotation = Quaternion.LookRotation(forward);
        var cover = g.AddComponent<T>();
        cover.inside = Child(g, "inside", Vector3.zero);
        cover.outside = Child(g, "outside", new Vector3(0.5f, 0f, 0.3f));
        return cover;
    }

    static EnemyCover Enemy(GameObject task, Vector3 position, EnemyCover.Range range)
    {
        var cover = Cover<EnemyCover>(task, position, -Vector3.forward);
        cover.range = range;
        return cover;
    }

    public static Mission Build(int tasks = 1)
    {
        var mission = new GameObject("Mission");
        mission.SetActive(false);
        for (int i = 0; i < tasks; i++)
        {
            var task = Child(mission, "Task" + (i + 1), Vector3.zero).gameObject;
            Cover<PlayerCover>(task, Vector3.zero, Vector3.forward).missionStartsHere = i == 0;
            Enemy(task, new Vector3(0, 0, 10), EnemyCover.Range.Close);
            Enemy(task, new Vector3(-3, 0, 12), EnemyCover.Range.Medium);
            Enemy(task, new Vector3(3, 0, 12), EnemyCover.Range.Medium).boss = true;
            Enemy(task, new Vector3(0, 0, 16), EnemyCover.Range.Far).sniper = true;
            Child(task, "Spawn", new Vector3(0, 0, 20)).gameObject.AddComponent<Spawn>();
            var drones = Child(task, "DroneSpawn", new Vector3(0, 3, 15)).gameObject.AddComponent<DroneSpawn>();
            drones.drone = true;
            Child(drones.gameObject, "DronePlace", new Vector3(0, -0.5f, -3)).gameObject.AddComponent<DronePlace>().canBeFirst = true;
            Child(task, "KillEnemies", Vector3.zero).gameObject.AddComponent<KillEnemies>();
            task.AddComponent<Task>();
        }
        var script = mission.AddComponent<Mission>();
        mission.SetActive(true);
        return script;
    }
}
