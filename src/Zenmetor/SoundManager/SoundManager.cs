using UnityEngine;
using Zenmetor.SoundManager.Internals;

namespace Zenmetor.SoundManager
{
    /// <summary>
    /// Effects by name, played through the engine's audio sources at the music or the sounds volume.
    /// An effect's clip is the audio asset Sounds/&lt;name&gt;; a change of volume reaches sounds already playing.
    /// </summary>
    public class SoundManager
    {
        static SoundManager _instance;

        readonly AudioSourcePool _pool = new AudioSourcePool();
        float _volumeMusic = 1f;
        float _volumeSounds = 1f;

        public static SoundManager Instance
        {
            get { return _instance ?? (_instance = new SoundManager()); }
        }

        public float VolumeMusic
        {
            get { return _volumeMusic; }
            set { _volumeMusic = value; UpdateVolumes(); }
        }

        public float VolumeSounds
        {
            get { return _volumeSounds; }
            set { _volumeSounds = value; UpdateVolumes(); }
        }

        // Null for an empty name or a missing clip.
        public ISoundEffect GetEffect(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var clip = Resources.Load("Sounds/" + name, typeof(AudioClip)) as AudioClip;
            return clip != null ? new SoundEffect(this, name, clip) : null;
        }

        internal IAudioSourceWrapper GetSource(IAudioSourceOwner owner)
        {
            var wrapper = _pool.GetSource(owner);
            if (wrapper != null) wrapper.source.volume = VolumeOf(owner);
            return wrapper;
        }

        float VolumeOf(IAudioSourceOwner owner)
        {
            return owner.isMusic ? _volumeMusic : _volumeSounds;
        }

        void UpdateVolumes()
        {
            foreach (var wrapper in _pool.sources)
                if (wrapper.owner != null) wrapper.source.volume = VolumeOf(wrapper.owner);
        }
    }
}
