/*
 * Fires when the player enters or stays in an area, or when OnUse is received. It broadcasts
 * OnActivate to this object and its children, then stays uncharged until rechargeDuration has
 * passed.
 */
using UnityEngine;

public class Trigger_ : MonoBehaviourExt
{
	public float rechargeDuration;
	
	bool charged = true;
	CountdownTimer rechargeTimer = new CountdownTimer();
	
	public bool Charged
	{
		get { return charged; }
	}

	public float rechargeLeftTime()
	{
		return rechargeTimer.LeftTime();
	}
		
	void Awake()
	{
		LogTo("Mission.Trigger");
	}
	
	void OnEnterArea(AreaVisitInfo info)
	{
		OnEnterOrStayInArea(info);
	}

	void OnStayInArea(AreaVisitInfo info)
	{
		OnEnterOrStayInArea(info);
	}
	
	void OnEnterOrStayInArea(AreaVisitInfo info)
	{
		if (info.visitor is Player)
		{
			// The test passes for this object's own area or, when a child named GetItem is found,
			// for any reported area.
			if (info.area == gameObject || Util.QuickFindChild(this, "GetItem"))
				Triggered();
		}
	}
		
	void OnUse(GameObject obj)
	{
		Triggered();
	}
	
	void ActivateChildren(bool activate)
	{
	}
	
	public void Triggered()
	{
		if (!charged)
			return;
		
		log.Info(gameObject, "triggered '{0}'", gameObject.name);
		
		charged = false;
		if (rechargeDuration != 0f)
			rechargeTimer.Run(rechargeDuration);
		
		BroadcastMessage("OnActivate");
		ActivateChildren(false);
	}
	
	void Update()
	{
		// With rechargeDuration 0 the trigger never recharges, so it fires only once.
		if (!charged && rechargeDuration != 0f && !rechargeTimer.IsRunning())
		{
			charged = true;
			ActivateChildren(true);
		}
	}
}
