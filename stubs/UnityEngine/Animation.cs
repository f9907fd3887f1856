// Stand-in for the engine's animation: the Animator remembers the state played on each layer; the parameters set go
// nowhere, as there is no controller to move between states or give them tags: a state is played by name, and its tag
// is its name. The legacy Animation plays named states whose clips have no frames, so a state ends once its time
// reaches its clip's length.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AvatarTarget { Root }

    public enum HumanBodyBones { Spine, Head, LeftHand, RightHand }

    public struct MatchTargetWeightMask
    {
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight)
        {
            this.positionXYZWeight = positionXYZWeight;
            this.rotationWeight = rotationWeight;
        }

        public Vector3 positionXYZWeight { get; set; }
        public float rotationWeight { get; set; }
    }

    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
        public int tagHash { get; internal set; }
    }

    public struct AnimatorTransitionInfo
    {
        public int userNameHash { get; internal set; }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        class Playing { public int hash; }

        [System.NonSerialized] readonly Dictionary<int, Playing> layers = new Dictionary<int, Playing>();
        [System.NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        // The hash the engine gives names: their CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; } = true;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) { }
        public void SetBool(int id, bool value) { }
        public void SetFloat(string name, float value) { }
        public void SetFloat(int id, float value) { }
        public void SetInteger(string name, int value) { }
        public void SetInteger(int id, int value) { }

        public void Play(string stateName, int layer = -1)
        {
            layers[Mathf.Max(layer, 0)] = new Playing { hash = StringToHash(stateName) };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!layers.TryGetValue(layerIndex, out var p)) return new AnimatorStateInfo();
            return new AnimatorStateInfo { nameHash = p.hash, tagHash = p.hash };
        }

        public bool IsInTransition(int layerIndex) { return false; }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }

        public float GetLayerWeight(int layerIndex) { return weights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { weights[layerIndex] = weight; }

        // No animation runs to bring the body there, so the match is made at once, by the mask's weights.
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask,
            float startNormalizedTime, float targetNormalizedTime = 1f)
        {
            Vector3 p = transform.position, w = weightMask.positionXYZWeight;
            transform.position = p + Vector3.Scale(matchPosition - p, w);
            transform.rotation = Quaternion.Slerp(transform.rotation, matchRotation, weightMask.rotationWeight);
        }

        // A humanoid's bones are found by name among the children; a model without them has none.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == humanBoneId.ToString());
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; internal set; }
    }

    public class AnimationState
    {
        float baseTime, startedAt, rate = 1f;
        bool on;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        // Time runs from the moment it was last set, at the speed then in force.
        public float time
        {
            get { return on ? Mathf.Clamp(baseTime + (Time.time - startedAt) * rate, 0f, length) : baseTime; }
            set { baseTime = value; startedAt = Time.time; }
        }

        public float speed { get { return rate; } set { time = time; rate = value; } }
        public bool enabled { get { return on; } set { time = time; on = value; } }

        internal bool playing { get { return on && (rate >= 0f ? time < length : time > 0f); } }
    }

    public class Animation : Behaviour, IEnumerable
    {
        [System.NonSerialized] readonly List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;

        // As there are no clips headless, asking for a state by name makes an empty one.
        public AnimationState this[string name]
        {
            get
            {
                var s = states.FirstOrDefault(x => x.name == name);
                if (s == null) states.Add(s = new AnimationState { name = name });
                return s;
            }
        }

        public bool isPlaying { get { return states.Any(s => s.playing); } }

        public bool Play(string animation)
        {
            var state = this[animation];
            foreach (var s in states.Where(s => s != state)) { s.enabled = false; s.time = 0f; }
            if (state.speed >= 0f && state.time >= state.length) state.time = 0f;
            state.enabled = true;
            return true;
        }

        // The default clip starts when the object becomes active. A prefab brings no clip headless: its default one
        // is taken to last one second, as the Animator's states do.
        internal void PlayAutomatically()
        {
            if (!playAutomatically || !enabled) return;
            if (clip == null) clip = new AnimationClip { name = "Default", length = 1f };
            if (this[clip.name].clip == null) this[clip.name].clip = clip;
            Play(clip.name);
        }

        public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }
    }
}
