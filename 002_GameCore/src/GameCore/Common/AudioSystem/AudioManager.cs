using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Common.AudioSystem
{
    /// <summary>
    /// Plays the game's sounds by name (clips from Resources/Sounds) through a few AudioSources kept
    /// on one object. The source a Play call used is left in lastUsedSource, so the caller can tune
    /// its pitch, volume or loop, or hand it to AddSound3D, right after the call. The volumes are
    /// kept in PlayerPrefs, so the settings screen finds them again on the next start.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        const string clipsFolder = "Sounds/";
        /// <summary>
        /// When this many sources are busy, the one started longest ago that does not loop is cut
        /// off and reused.
        /// </summary>
        const int maxSources = 16;
        const string backgroundVolumeKey = "BackgroundVolume";
        const string soundsVolumeKey = "SoundsVolume";

        static AudioManager _inst;

        /// <summary>
        /// Ordered by last use, the least recently used first.
        /// </summary>
        readonly List<AudioSource> sources = new List<AudioSource>();
        /// <summary>
        /// Sources waiting for their delay; they are not handed out meanwhile.
        /// </summary>
        readonly HashSet<AudioSource> delayed = new HashSet<AudioSource>();

        public static AudioSource lastUsedSource { get; private set; }

        public static float BackgroundVolume
        {
            get { return PlayerPrefs.GetFloat(backgroundVolumeKey, 1f); }
            set { PlayerPrefs.SetFloat(backgroundVolumeKey, value); }
        }

        /// <summary>
        /// Applies to the sounds played from then on.
        /// </summary>
        public static float SoundsVolume
        {
            get { return PlayerPrefs.GetFloat(soundsVolumeKey, 1f); }
            set { PlayerPrefs.SetFloat(soundsVolumeKey, value); }
        }

        static AudioManager Inst
        {
            get
            {
                if (_inst == null)
                {
                    var obj = new GameObject("AudioManager");
                    DontDestroyOnLoad(obj);
                    _inst = obj.AddComponent<AudioManager>();
                }
                return _inst;
            }
        }

        void Awake()
        {
            _inst = this;
        }

        /// <summary>
        /// Starts the sound delay seconds from now; lastUsedSource is set at once.
        /// </summary>
        public static void Play(string soundName, float delay = 0f)
        {
            var inst = Inst;
            var source = inst.TakeSource();
            source.clip = Resources.Load<AudioClip>(clipsFolder + soundName);
            source.volume = SoundsVolume;
            source.pitch = 1f;
            source.loop = false;
            lastUsedSource = source;
            if (delay > 0f)
            {
                inst.delayed.Add(source);
                inst.StartCoroutine(inst.PlayLater(source, delay));
            }
            else
            {
                source.Play();
            }
        }

        /// <summary>
        /// Makes the sound come from target: the source moves with it (and goes with it when it is
        /// destroyed).
        /// </summary>
        public static void AddSound3D(AudioSource source, Transform target)
        {
            source.transform.SetParent(target, false);
            source.transform.localPosition = Vector3.zero;
        }

        IEnumerator PlayLater(AudioSource source, float delay)
        {
            yield return new WaitForSeconds(delay);
            delayed.Remove(source);
            if (source != null)
                source.Play();
        }

        AudioSource TakeSource()
        {
            // Sources that went with a destroyed 3D target are dropped.
            sources.RemoveAll(s => s == null);
            delayed.RemoveWhere(s => s == null);

            var source = sources.Find(s => !s.isPlaying && !delayed.Contains(s));
            if (source == null && sources.Count >= maxSources)
                source = sources.Find(s => !s.loop && !delayed.Contains(s));
            if (source == null)
            {
                var obj = new GameObject("Sound");
                obj.transform.SetParent(transform, false);
                source = obj.AddComponent<AudioSource>();
            }
            else
            {
                source.Stop();
                sources.Remove(source);
                // A source last placed on a 3D target comes back here.
                if (source.transform.parent != transform)
                    source.transform.SetParent(transform, false);
            }
            sources.Add(source);
            return source;
        }
    }
}
