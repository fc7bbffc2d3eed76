/*
 * Switches an audio source on and off and sets its volume from the 2D distance between this object
 * and the main camera. OnEnable checks at once, LateUpdate re-checks at most once per _testDelay
 * seconds, and OnDisable shuts the source off and clears the flags so the next check starts fresh.
 * Volume falls on a fourth-power curve from 0 dB at the centre to -80 dB at _range.
 */
using Assets.Utilities.Audio;
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    public class BatsAudio : MonoBehaviour
    {
        [SerializeField] private AudioSource _audioSource;
        [SerializeField, Assets.Utilities.Attributes.Min(0.01f)] private float _range;
        [SerializeField, Range(0, 2)] private float _testDelay;

        private Transform _target;
        /// <summary>
        /// Time.time before which LateUpdate skips the distance check.
        /// </summary>
        private float _testTimeStamp;

        private bool _paused;
        private bool _enabled;
        private bool _quitting;

        private void Awake()
        {
            if (_audioSource == null)
            {
                gameObject.SetActive(false);
            }

            _target = Camera.main.transform;
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        private void OnDisable()
        {
            if (_quitting)
                return;

            _paused = true;
            // Clearing _enabled makes the next UpdateAudioSourceState see a change, so it
            // reactivates and plays the source if still in range.
            _enabled = false;
            _audioSource.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            _paused = false;
            UpdateAudioSourceState();
        }

        private void LateUpdate()
        {
            if (_audioSource == null || _paused || _testTimeStamp > Time.time)
            {
                return;
            }

            UpdateAudioSourceState();

            _testTimeStamp = Time.time + _testDelay;
        }

        private void UpdateAudioSourceState()
        {
            Vector2 targetPosition = _target.position;
            // Both positions are cast to Vector2, so any depth difference on z, such as the
            // camera's offset, is ignored.
            Vector2 position = transform.position;
            float distance = Vector2.Distance(targetPosition, position);
            bool inRange = distance < _range;
            if (_enabled != inRange)
            {
                _enabled = inRange;
                _audioSource.gameObject.SetActive(_enabled);
                if (_enabled && !_audioSource.isPlaying)
                {
                    _audioSource.Play();
                }
            }
            if (inRange)
            {
                // Example: distance 5 with range 10 gives t 0.5, t^4 0.0625 and -5 dB; distance 9
                // gives about -52.5 dB, so volume stays high near the centre and drops fast near
                // the edge.
                float t = distance / _range;
                t = t * t * t * t;
                float dB = t * -80f;
                _audioSource.volume = AudioMath.dBToVolume(dB);
            }
        }
    }
}
