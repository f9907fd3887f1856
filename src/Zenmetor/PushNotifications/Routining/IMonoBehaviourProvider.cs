/*
 * Supplies a MonoBehaviour, with Release for when it is no longer needed.
 */
using UnityEngine;

namespace Zenmetor.PushNotifications.Routining
{
    public interface IMonoBehaviourProvider
    {
        MonoBehaviour monoBehaviour { get; }
        void Release();
    }
}
