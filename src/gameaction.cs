/*
 * Base for one-shot game actions that go from Created to Started and then to Finished or
 * Terminated. Start throws for an action already Started or later, so a subclass must set it back
 * to Created before it can run again. Finish and Terminate call Release before setting the state
 * and raising their event.
 */
using System;

public abstract class GameAction
{
	ActionState _state = ActionState.Created;

	public ActionState actionState
	{
		get { return _state; }
		protected set
		{
			_state = value;
		}
	}

	public event Action<GameAction> OnFinish;
	public event Action<GameAction> OnTerminate;

	public virtual void Start()
	{
		if (_state >= ActionState.Started)
		{
			throw (new Exception(string.Format("Action '{0}' has been yet started.", GetType().Name)));
		}
		else
		{
			_state = ActionState.Started;
		}
	}

	public virtual void Pause()
	{
	}

	public virtual void Resume()
	{
	}

	public virtual void Terminate()
	{
		Release();
		_state = ActionState.Terminated;
		if (OnTerminate != null)
		{
			OnTerminate(this);
		}
	}

	protected void Finish(GameAction action)
	{
		Release();
		_state = ActionState.Finished;
		if (OnFinish != null)
		{
			OnFinish(this);
		}
	}

	protected void Finish()
	{
		Finish(null);
	}

	protected virtual void Release()
	{
	}
}
