/*
 * A named clip is played through sources borrowed from the SoundManager. A one-shot Play starts a
 * non-looping source and releases it at once, so the pool can reuse it once the clip ends.
 * SpawnInstance hands looping playback to a SoundEffectInstance instead.
 */
using System;
using UnityEngine;

namespace Zenmetor.SoundManager.Internals
{
    public class SoundEffect : ISoundEffect, IAudioSourceOwner
    {
        readonly SoundManager _manager;
        AudioClip _clip;

        public bool isMusic { get; private set; }

        public SoundEffect(SoundManager manager, string name, AudioClip clip)
        {
            _manager = manager;
            _clip = clip;
            // Effects named music... play at the music volume, all others at the sounds volume.
            isMusic = name.StartsWith("music", StringComparison.OrdinalIgnoreCase);
        }

        public void Play()
        {
            PlayOnce(null);
        }

        public void Play(Vector3 position)
        {
            PlayOnce(position);
        }

        void PlayOnce(Vector3? position)
        {
            // After Dispose the clip is null, so Play does nothing and SpawnInstance returns null.
            if (_clip == null) return;
            var wrapper = _manager.GetSource(this);
            // Null when every pooled source is held and none is released; the sound is then
            // skipped.
            if (wrapper == null) return;
            wrapper.source.clip = _clip;
            wrapper.source.loop = false;
            if (position.HasValue) wrapper.source.transform.position = position.Value;
            wrapper.source.Play();
            wrapper.Release();
        }

        public ISoundEffectInstance SpawnInstance()
        {
            return _clip == null ? null : new SoundEffectInstance(_manager, _clip, isMusic);
        }

        public void Dispose()
        {
            _clip = null;
        }
    }
}
