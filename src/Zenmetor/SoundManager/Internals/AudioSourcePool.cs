using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenmetor.SoundManager.Internals
{
    /// <summary>
    /// Audio sources on children of one object that lives through level loads. There are at most as
    /// many as the engine plays at once; when all are taken, the released source lent the longest ago
    /// is cut short and lent again.
    /// </summary>
    public class AudioSourcePool : IAudioSourceProvider
    {
        const int MaxSources = 32;

        // In the order they were last lent, oldest first.
        readonly List<AudioSourceWrapper> _sources = new List<AudioSourceWrapper>();
        GameObject _root;

        public IEnumerable<IAudioSourceWrapper> sources
        {
            get { return _sources; }
        }

        public IAudioSourceWrapper GetSource(IAudioSourceOwner owner)
        {
            if (!_root)
            {
                _root = new GameObject("SoundManager");
                UnityEngine.Object.DontDestroyOnLoad(_root);
                _sources.Clear();
            }

            var wrapper = _sources.FirstOrDefault(w => w.isFree);
            if (wrapper == null && _sources.Count < MaxSources)
            {
                var go = new GameObject("AudioSource" + _sources.Count);
                go.transform.parent = _root.transform;
                wrapper = new AudioSourceWrapper(go.AddComponent<AudioSource>());
            }
            else if (wrapper == null)
            {
                wrapper = _sources.FirstOrDefault(w => w.released);
                if (wrapper == null) return null;
            }

            _sources.Remove(wrapper);
            _sources.Add(wrapper);
            wrapper.Take(owner);
            return wrapper;
        }

        public void Dispose()
        {
            if (_root) UnityEngine.Object.Destroy(_root);
            _root = null;
            _sources.Clear();
        }
    }
}
