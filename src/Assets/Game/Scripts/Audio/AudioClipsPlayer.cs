/*
 * Plays one of an inspector-configured list of clips as a one-shot on the attached AudioSource,
 * each at its own volume. Awake caches the source and turns off looping and play-on-awake, so
 * sound comes only from Play with a clip index.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// A custom sound effect player.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(AudioSource))]
    public class AudioClipsPlayer : MonoBehaviour
    {
        [SerializeField] private TargetAudioClip[] _audioClips;

        private AudioSource _audioSource;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            if (_audioSource == null)
            {
                return;
            }
            _audioSource.loop = false;
            _audioSource.playOnAwake = false;
        }

        private void Play(int idx)
        {
            // A stored SfxOn of 0 mutes every clip; if the key was never saved, clips still play.
            if (PlayerPrefs.HasKey("SfxOn") && PlayerPrefs.GetInt("SfxOn", 1) == 0)
            {
                return;
            }

            // Out-of-range indices and empty slots are ignored silently.
            if (_audioSource != null && _audioClips != null && idx >= 0 && idx < _audioClips.Length && _audioClips[idx].AudioClip != null)
            {
                _audioSource.PlayOneShot(_audioClips[idx].AudioClip, _audioClips[idx].Volume);
            }
        }

        [System.Serializable]
        private struct TargetAudioClip
        {
            public AudioClip AudioClip;
            [Range(0, 1)] public float Volume;
        }
    }
}
