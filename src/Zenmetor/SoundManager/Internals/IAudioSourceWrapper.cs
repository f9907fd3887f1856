using UnityEngine;

namespace Zenmetor.SoundManager.Internals
{
    /// <summary>
    /// A source lent to an owner. After Release it may still play out what it was playing, and is
    /// handed to someone else once it has stopped.
    /// </summary>
    public interface IAudioSourceWrapper
    {
        AudioSource source { get; }
        IAudioSourceOwner owner { get; }
        void Release();
    }
}
