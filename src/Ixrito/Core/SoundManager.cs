using UnityEngine;

namespace Ixrito.Core
{
    /// <summary>
    /// Indexes into the SoundManager's clip list.
    /// </summary>
    public enum SOUND
    {
        BOUNCE,
        FIRE,
        HIT,
        SWOOSH,
        WAVE_COMPLETE,
        GAME_OVER
    }

    /// <summary>
    /// The SOUND indexes that are passed as plain ints.
    /// </summary>
    public static class SoundClips
    {
        public const int WAVE_COMPLETE = (int)SOUND.WAVE_COMPLETE;
        public const int GAME_OVER = (int)SOUND.GAME_OVER;
    }

    /// <summary>
    /// Plays the game's clips by index, one AudioSource per clip. The on/off choice is kept in
    /// PlayerPrefs, and nothing is played while sound is off.
    /// </summary>
    public class SoundManager : MonoBehaviour
    {
        [SerializeField]
        private AudioClip[] _clips;

        private AudioSource[] _sources;

        private static SoundManager _instance;

        private const string SoundOnKey = "SOUND_ON";

        /// <summary>
        /// On unless the player has turned it off.
        /// </summary>
        public static bool IsSoundOn
        {
            get { return PlayerPrefs.GetInt(SoundOnKey, 1) == 1; }
        }

        private void Awake()
        {
            _instance = this;
            _sources = new AudioSource[_clips.Length];
            for (int i = 0; i < _clips.Length; i++)
            {
                _sources[i] = gameObject.AddComponent<AudioSource>();
                _sources[i].clip = _clips[i];
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Turning sound off also stops whatever is playing.
        /// </summary>
        public static void ToggleSound()
        {
            PlayerPrefs.SetInt(SoundOnKey, IsSoundOn ? 0 : 1);

            if (!IsSoundOn && _instance != null)
            {
                for (int i = 0; i < _instance._sources.Length; i++)
                {
                    _instance._sources[i].Stop();
                }
            }
        }

        public static void PlaySound(int index)
        {
            PlaySound(index, false);
        }

        /// <summary>
        /// A looping clip plays until sound is turned off; an index outside the clip list plays
        /// nothing.
        /// </summary>
        public static void PlaySound(int index, bool loop)
        {
            if (IsSoundOn && _instance != null && index >= 0 && index < _instance._sources.Length)
            {
                AudioSource source = _instance._sources[index];
                source.loop = loop;
                source.Play();
            }
        }
    }
}
