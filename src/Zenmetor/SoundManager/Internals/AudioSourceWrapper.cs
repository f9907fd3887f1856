/*
 * Pairs one pooled audio source with its current owner and a released flag, which the pool reads
 * to choose a source to lend.
 */
using UnityEngine;

namespace Zenmetor.SoundManager.Internals
{
    public class AudioSourceWrapper : IAudioSourceWrapper
    {
        public AudioSource source { get; private set; }
        public IAudioSourceOwner owner { get; private set; }
        public bool released { get; private set; }

        public AudioSourceWrapper(AudioSource source)
        {
            this.source = source;
        }

        public bool isFree
        {
            get { return owner == null || (released && !source.isPlaying); }
        }

        public void Take(IAudioSourceOwner newOwner)
        {
            // Stopping here cuts short a released sound when the pool lends its source to a new
            // owner.
            if (source.isPlaying) source.Stop();
            owner = newOwner;
            released = false;
        }

        public void Release()
        {
            released = true;
        }
    }
}
