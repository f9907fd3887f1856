// Stand-in for the engine's animation: the Animator remembers the parameters set and the state played on each layer
// (a state lasts one second headless, so its normalized time runs from 0 to 1 in a second). There is no controller to
// move between states or give them tags: a state is played by name, and its tag is its name; the legacy Animation
// plays named states whose clips have no frames, so a state ends once its time reaches its clip's length.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AvatarTarget { Root, Body, LeftFoot, RightFoot, LeftHand, RightHand }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand
    }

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
        public float normalizedTime { get; internal set; }
    }

    public struct AnimatorTransitionInfo
    {
        public int nameHash { get; internal set; }
        public int userNameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        class Playing { public int hash; public float from, at; }

        [System.NonSerialized] readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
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

        T Get<T>(int id) { return parameters.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { parameters[id] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            layers[Mathf.Max(layer, 0)] = new Playing { hash = stateNameHash, from = normalizedTime, at = Time.time };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!layers.TryGetValue(layerIndex, out var p)) return new AnimatorStateInfo();
            return new AnimatorStateInfo { nameHash = p.hash, tagHash = p.hash, normalizedTime = p.from + (Time.time - p.at) * speed };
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
        public float weight { get; set; } = 1f;

        // Time runs from the moment it was last set, at the speed then in force.
        public float time
        {
            get { return on ? Mathf.Clamp(baseTime + (Time.time - startedAt) * rate, 0f, length) : baseTime; }
            set { baseTime = value; startedAt = Time.time; }
        }

        public float speed { get { return rate; } set { time = time; rate = value; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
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

        public void AddClip(AnimationClip clip, string newName) { this[newName].clip = clip; }

        public bool isPlaying { get { return states.Any(s => s.playing); } }
        public bool IsPlaying(string name) { return states.Any(s => s.name == name && s.playing); }

        public bool Play() { return Play(clip != null ? clip.name : states.Select(s => s.name).FirstOrDefault() ?? ""); }
        public bool Play(string animation)
        {
            var state = this[animation];
            foreach (var s in states.Where(s => s != state)) { s.enabled = false; s.time = 0f; }
            if (state.speed >= 0f && state.time >= state.length) state.time = 0f;
            state.enabled = true;
            return true;
        }

        public void Stop() { foreach (var s in states) { s.enabled = false; s.time = 0f; } }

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
