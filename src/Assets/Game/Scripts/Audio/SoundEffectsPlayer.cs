/*
 * Batches sound effect requests and plays them together in LateUpdate. Each is played as a
 * one-shot on the required AudioSource at the effect's volume. An effect already queued this frame
 * is not added again, so repeated requests within one frame play once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
	[RequireComponent(typeof(AudioSource))]
    public class SoundEffectsPlayer : MonoBehaviour
    {
        public bool Enabled
        {
            get
            {
                return _soundEffectsSource.enabled;
            }
            // Disabling or re-enabling an enabled source first stops current sounds and drops
            // queued requests.
            set
            {
                if (_soundEffectsSource.enabled)
                {
                    _soundEffectsSource.Stop();
                    _soundEffectsToPlay.Clear();
                }

                _soundEffectsSource.enabled = value;
            }
        }

        public void Play(SoundEffect soundEffect)
        {
            // AudioClip picks a random variant on each read, so the clip checked here may differ
            // from the one played later.
            if (soundEffect == null || soundEffect.AudioClip == null || !_soundEffectsSource.enabled || _soundEffectsToPlay.Contains(soundEffect))
            {
                return;
            }

            _soundEffectsToPlay.Add(soundEffect);
        }

        private void Awake()
        {
            _soundEffectsSource = gameObject.GetComponent<AudioSource>();
            _soundEffectsToPlay = new List<SoundEffect>(16);
        }

        private void LateUpdate()
        {
            if (_soundEffectsToPlay == null || _soundEffectsToPlay.Count <= 0)
            {
                return;
            }

            // Reads AudioClip again, so a multi-clip effect picks its variant at play time.
            for (int i = 0; i < _soundEffectsToPlay.Count; i++)
            {
                var effect = _soundEffectsToPlay[i];
                _soundEffectsSource.PlayOneShot(effect.AudioClip, effect.Volume);
            }

            _soundEffectsToPlay.Clear();
        }

        #region Private Fields

        private AudioSource _soundEffectsSource;

        private List<SoundEffect> _soundEffectsToPlay;

        #endregion
    }
}
