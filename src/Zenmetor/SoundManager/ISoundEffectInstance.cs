using System;
using UnityEngine;

namespace Zenmetor.SoundManager
{
    // One playing sound of an effect; it holds its audio source until disposed.
    public interface ISoundEffectInstance : IDisposable
    {
        void Play();
        void Stop();
        Vector3 position { get; set; }
    }
}
