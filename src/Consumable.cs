/*
 * Base for items and abilities that are used up under a cooldown. The count lives in player info
 * under the data's id, and readiness needs both the cooldown elapsed and a positive count. Consume
 * stamps the time, decrements the count, plays the sound, runs the OnConsume hook and raises the
 * consumed event, in that order.
 */
using Zenmetor.SoundManager;

using UnityEngine;

public abstract class Consumable
{
    public Player               owner { get; private set; }
    ConsumableData              _data;
    Texture2D                   _hudIcon;
    protected float             _lastConsumeTime = 0.0f;
    protected float             _cooldown = 0.0f;

    public Consumable(ConsumableData data)
    {
        _data = data;
        _cooldown = _data.cooldown;
        // Backdating the last use by one cooldown makes the item ready at once: cooldown 1 at time
        // 10 gives 9, so the time left is max(0, 1 - 1) = 0.
        _lastConsumeTime = Time.time - _cooldown;
    }

    public string id                                { get { return _data.id; } }

    public virtual bool IsShownInActivePause()
    {
        return true;
    }

    public Texture2D hudIconTexture
    {
        get
        {
            // The field is passed by ref so the helper can store the loaded texture in it.
            return Util.GetCachedOrLoad<Texture2D>(ref _hudIcon, _data.hudIconTexturePath);
        }
    }

    public virtual int count
    {
        get { return Singleton.playerInfo.consumables.GetConsumableCount(_data.id); }
        set { Singleton.playerInfo.consumables.SetConsumableCount(_data.id, value); }
    }
    
    public float GetRechargeTimeLeft()
    {
        return Mathf.Max(0.0f, _cooldown - (Time.time - _lastConsumeTime));
    }

    public float GetRechargeProgress()
    {
        // A zero cooldown reports full progress and avoids dividing by zero; cooldown 4 with 1
        // second elapsed gives 3 left and progress 0.25.
        return _cooldown > 0.0f ? 1.0f - Mathf.Clamp01(GetRechargeTimeLeft() / _cooldown) : 1.0f;
    }

    public bool IsAvailable()
    {
        return _data.IsAvailbale();
    }

    public virtual bool IsReadyToConsume()
    {
        return GetRechargeTimeLeft() <= 0.0f && count > 0;
    }

    public virtual void ApplyUpgrade(UpgradeTreeData.StatNodeData upgrade)
    {
    }

    public virtual void Init(Player player)
    {
        owner = player;
    }

    protected virtual void OnConsume()
    {
    }

    public void Consume()
    {
        // Returning early leaves the timestamp and count untouched, so a call that is not ready
        // changes nothing.
        if (!IsReadyToConsume())
        {
            return;
        }

        _lastConsumeTime = Time.time;
        count--;

        if (!string.IsNullOrEmpty(_data.consumeSound))
        {
            ISoundEffect sfx = SoundManager.Instance.GetEffect(_data.consumeSound);
            if (sfx != null)
            {
                sfx.Play();
                sfx.Dispose();
            }
        }


        OnConsume();

        Singleton.events.onConsumed(Scene.Player, this);
    }
}
