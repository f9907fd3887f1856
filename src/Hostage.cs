/// <summary>
/// A hostage on the player's side: it stays where it was put, enemy fire can kill it, and when the
/// stage is won it is rescued, which scores, and nothing hurts it any more.
/// </summary>
public class Hostage : Character
{
    bool _rescued;

    public override void Init(Hive.EnemyInfo newEnemyInfo)
    {
        base.Init(newEnemyInfo);
        LogTo("Char.Hostage");
    }

    public void OnWasRescued()
    {
        if (_rescued || !IsAlive())
            return;

        _rescued = true;
        isInvulnerable = true;
        if (Scene.Score)
            Scene.Score.OnHostageWasRescued(this);
    }
}
