using System;
using UnityEngine;

namespace Zenmetor.SoundManager
{
    /// <summary>
    /// One playing sound of an effect; it holds its audio source until disposed.
    /// </summary>
    public interface ISoundEffectInstance : IDisposable
    {
        void Play();
        void Stop();
        Vector3 position { get; set; }
    }
}
