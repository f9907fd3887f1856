using System;
using UnityEngine;

namespace Zenmetor.SoundManager
{
    /// <summary>
    /// A named effect. Play sounds it once (at a point in the world, if given); SpawnInstance gives a
    /// sound of its own that keeps playing until stopped. Disposing the effect lets sounds already
    /// started play on.
    /// </summary>
    public interface ISoundEffect : IDisposable
    {
        void Play();
        void Play(Vector3 position);
        ISoundEffectInstance SpawnInstance();
    }
}
