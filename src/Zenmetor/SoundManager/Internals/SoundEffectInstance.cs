/*
 * The source is taken once, at construction, and kept until Dispose, so Play and Stop can repeat
 * on the same looping source.
 */
using UnityEngine;

namespace Zenmetor.SoundManager.Internals
{
    /// <summary>
    /// Loops from Play until Stop; without a free source it stays silent.
    /// </summary>
    public class SoundEffectInstance : ISoundEffectInstance, IAudioSourceOwner
    {
        IAudioSourceWrapper _wrapper;

        public bool isMusic { get; private set; }

        public SoundEffectInstance(SoundManager manager, AudioClip clip, bool isMusic)
        {
            this.isMusic = isMusic;
            _wrapper = manager.GetSource(this);
            if (_wrapper == null) return;
            _wrapper.source.clip = clip;
            _wrapper.source.loop = true;
        }

        public Vector3 position
        {
            get { return _wrapper != null ? _wrapper.source.transform.position : Vector3.zero; }
            set { if (_wrapper != null) _wrapper.source.transform.position = value; }
        }

        public void Play()
        {
            if (_wrapper != null) _wrapper.source.Play();
        }

        public void Stop()
        {
            if (_wrapper != null) _wrapper.source.Stop();
        }

        public void Dispose()
        {
            if (_wrapper == null) return;
            // Stopping before Release makes the source free at once, since a released source
            // counts as free only when silent.
            _wrapper.source.Stop();
            _wrapper.Release();
            // Clearing the wrapper makes a second Dispose, and any later Play, Stop or position
            // call, do nothing.
            _wrapper = null;
        }
    }
}
