/*
 * Holds timing for one state of a StateMachine. When interrupted is true, Enter keeps the old
 * start time and elapsed time and Leave keeps endTime, so a resumed state continues where it
 * stopped.
 */
using UnityEngine;
/// <summary>
/// Base for machine states; time advances only through Update and restarts when a state is entered anew.
/// </summary>
public abstract class State
{
    public string name { get { return GetType().Name.ToStringShort(); } }
    public float duration { get; set; }
    public float time { get; protected set; }
    /// <summary>
    /// Goes negative once time passes duration.
    /// </summary>
    public float timeLeft { get { return duration - time; } }
    public float startTime { get; private set; }
    public float endTime { get; private set; }
    /// <summary>
    /// Time 1.5 of duration 3 gives 0.5; a zero duration counts as complete, 1.
    /// </summary>
    public float progress { get { return duration != 0 ? time / duration : 1; } }
    public bool interrupted { get; set; }

    public virtual void Enter()
    {
        if (!interrupted)
        {
            startTime = Time.time;
            time = 0;
        }
    }

    public virtual void Update()
    {
        time += Time.deltaTime;
    }

    public virtual void Leave()
    {
        if (!interrupted)
            endTime = Time.time;
    }

    public State SetDuration(float duration)
    {
        this.duration = duration;
        return this;
    }
}
