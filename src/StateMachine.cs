/*
 * Runs states in a planned sequence. The first node of plan is the current state, and states left
 * by Change or Done go to the front of history. Every planned state first passes through Specify.
 * Leaving calls the state's Leave and then OnLeave; entering calls Enter and then OnEnter, and an
 * empty plan gets the specified default state. Update advances only the current state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class StateMachine<TState> where TState : State
{
    /// <summary>
    /// Each event starts with an empty handler, so it can be invoked without a null check.
    /// </summary>
    public event Action<TState> OnEnter = a => { };
    public event Action<TState> OnUpdate = a => { };
    public event Action<TState> OnLeave = a => { };
    public Func<TState, TState> Specify = state => state;

    protected LinkedList<TState> plan { get; private set; }
    public TState current { get { return plan.First.Value; } }
    protected LinkedList<TState> history { get; private set; }
    public TState previous { get { return history.First != null ? history.First.Value : null; } }
    protected TState defaultState { get; private set; }

    public StateMachine(TState defaultState, Action<TState> OnEnter, Action<TState> OnUpdate, Action<TState> OnLeave, Func<TState, TState> Specify, params TState[] firstStates)
    {
        this.defaultState = defaultState;
        this.Specify = Specify ?? this.Specify;
        this.OnEnter += OnEnter;
        this.OnUpdate += OnUpdate;
        this.OnLeave += OnLeave;

        plan = new LinkedList<TState>();
        history = new LinkedList<TState>();

        Plan(firstStates);
        // The constructor enters at once, so the default state runs when no first states are
        // given.
        Enter();
    }

    public void Update()
    {
        current.Update();
        OnUpdate(current);
    }

    private void Enter()
    {
        if (plan.First == null)
            plan.AddFirst(Specify(defaultState));
        current.Enter();
        OnEnter(current);
    }

    private void Leave()
    {
        current.Leave();
        OnLeave(current);
    }

    public void Change(params TState[] states)
    {
        Change(0, states);
    }

    public void Change(int keepPlanAmount, params TState[] states)
    {
        if (keepPlanAmount == 0)
        {
            // With nothing kept, the current state is left, recorded in history and replaced by
            // the new plan, whose first state is then entered.
            Leave();
            history.AddFirst(current);
            plan.Clear();
            Plan(states);
            Enter();
        }
        else
        {
            // Otherwise the first keepPlanAmount states are kept and the new ones appended,
            // without leaving or entering: with plan A, B, C and 1 kept, Change(1, D) gives A, D
            // and A keeps running.
            plan = new LinkedList<TState>(plan.Take(keepPlanAmount));
            Plan(states);
        }
    }

    public void Interrupt(params TState[] states)
    {
        var interruptedState = current;

        // The flag stops Leave from setting endTime now and keeps the elapsed time when this state
        // is entered again.
        interruptedState.interrupted = true;

        Leave();

        {
            // Added in reverse at the front, so they run in the given order ahead of the
            // interrupted state, which stays in the plan behind them.
            foreach (var state in states.Reverse())
            {
                plan.AddFirst(Specify(state));
            }
        }

        Enter();
    }

    public void Done()
    {
        Leave();
        history.AddFirst(current);
        // Removes the finished state; when none remain, Enter falls back to the default.
        plan.RemoveFirst();
        Enter();
    }

    public void Plan(params TState[] states)
    {
        foreach (var state in states)
        {
            plan.AddLast(Specify(state));
        }
    }


    public IEnumerable<TState> xplan
    {
        get { return plan; }
    }

    public IEnumerable<TState> xhistory
    {
        get { return history; }
    }

    public string planStr {
        get
        {
            return string.Join(", ", plan.Select(s => ToStr(s)).ToArray());
        }
    }

    public string historyStr
    {
        get
        {
            return string.Join(", ", history.Select(s => ToStr(s)).ToArray());
        }
    }

    private static string ToStr(TState s) {
        return s.ToStringShort();
    }
}
