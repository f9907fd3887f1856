/*
 * Finishes once its predicate returns true, checking it at Start and then on each time-control
 * update.
 */
using System;

public class ActionTrigger : GameAction
{
	private Func<bool> predicate;

	public ActionTrigger(Func<bool> predicate)
	{
		this.predicate = predicate;
	}

	private void Handle_Update()
	{
		if (predicate())
		{
			Finish();
		}
	}

	public override void Start ()
	{
		base.Start();
		Singleton.timeControl.onUpdate += Handle_Update;
		// Checking at once lets a predicate that is already true finish within Start.
		Handle_Update();
	}

	protected override void Release ()
	{
		if (Singleton.Exists())
		{
			Singleton.timeControl.onUpdate -= Handle_Update;
		}

		base.Release ();
	}
}
