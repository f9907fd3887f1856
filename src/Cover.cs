using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A place to take cover at: the character stands at inside and aims from outside. A cover protects
/// while it is covered and its destructible parts (if it has any) are not all destroyed.
/// </summary>
public class Cover : MonoBehaviourExt
{
    /// <summary>
    /// The side of the cover the character leans out to.
    /// </summary>
    public enum Side { Left, Right }

    /// <summary>
    /// What happened to a cover, as the Hive tells the character in it.
    /// </summary>
    public enum Change { Damaged, Destroyed }

    public Transform inside;
    public Transform outside;
    public Side side = Side.Right;
    public bool covered = true;
    // A low cover: the character sits behind it, and sits to aim over it when sittingOut.
    public bool sittingIn;
    public bool sittingOut;

    List<Destructible> _destructibles = new List<Destructible>();

    protected virtual void Awake()
    {
        LogTo("Mission.Cover");
        _destructibles.AddRange(GetComponentsInChildren<Destructible>());
    }

    public Vector3 insideCharacterPosition { get { return inside.position; } }
    public Quaternion insideCharacterRotation { get { return inside.rotation; } }

    public bool IsCovered()
    {
        return covered && (_destructibles.Count == 0 || GetDestructibles().Count > 0);
    }

    public bool IsSittingIn()
    {
        return sittingIn;
    }

    public bool IsSittingOut()
    {
        return sittingOut;
    }

    // How far, in whole meters on the ground, the aiming place is from the inside one.
    public int OutRangeAsInt()
    {
        Vector3 delta = outside.position - inside.position;
        delta.y = 0;
        return Mathf.RoundToInt(delta.magnitude);
    }

    // The parts of the cover still standing.
    public List<Destructible> GetDestructibles()
    {
        return _destructibles.Where(d => d && !d.IsDestroyed()).ToList();
    }

    // A part of the cover was damaged or destroyed: the one taking it is told through the Hive,
    // and a destroyed part scores.
    public void OnDestructibleChanged(Destructible destructible)
    {
        if (!Scene.Exists())
            return;

        bool destroyed = destructible.IsDestroyed();
        if (Scene.Hive)
            Scene.Hive.OnCoverWasChanged(this, destroyed ? Change.Destroyed : Change.Damaged);
        if (destroyed && Scene.Score != null)
            Scene.Score.OnDestructibleWasDestroyed(this);
    }
}
