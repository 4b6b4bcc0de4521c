// Stand-in for the Unity engine: audio (AudioSource, AudioClip) and animation (Animator). Nothing is heard
// or animated: they hold what is set on them, so that the code can read it back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    /// <summary>Play switches isPlaying on until Stop (there is no sound, so nothing ends by itself).</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash;

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == nameHash;
        }
    }

    /// <summary>Keeps the parameters set on it and the state last played.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        private int _stateHash;

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            return name == null ? 0 : name.GetHashCode();
        }

        public void SetBool(string name, bool value) { _parameters[name] = value; }
        public void SetFloat(string name, float value) { _parameters[name] = value; }
        public void SetInteger(string name, int value) { _parameters[name] = value; }
        public void SetTrigger(string name) { _parameters[name] = true; }

        public bool GetBool(string name) { return Get(name) is bool && (bool)Get(name); }
        public float GetFloat(string name) { return Get(name) is float ? (float)Get(name) : 0f; }
        public int GetInteger(string name) { return Get(name) is int ? (int)Get(name) : 0; }

        private object Get(string name)
        {
            object value;
            return _parameters.TryGetValue(name, out value) ? value : null;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            _stateHash = StringToHash(stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { nameHash = _stateHash };
        }

        /// <summary>States switch at once here, so there is never a blend in progress.</summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }
    }
}
