/*
 * Plays sound effects from a serialized list, either by index or by object name, or asks
 * SoundManager to play one by name. An out-of-range index, a null list or entry, or an empty name
 * plays nothing.
 */
using Assets.Game.Scripts.Audio;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Animation
{
    [DisallowMultipleComponent]
    public class SoundEffectsTrigger : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private SoundEffect[] _soundEffects;

        #endregion


        #region Methods

        private void Play(int idx)
        {
            if (_soundEffects == null || idx < 0 || idx >= _soundEffects.Length)
            {
                return;
            }

            _soundEffects[idx]?.Play();
        }

        private void PlayByName(string soundEffectName)
        {
            if (_soundEffects == null || _soundEffects.Length == 0 || string.IsNullOrEmpty(soundEffectName))
            {
                return;
            }

            // The first entry whose object name matches is played; later entries with the same
            // name are ignored.
            for (var i = 0; i < _soundEffects.Length; i++)
            {
                if (_soundEffects[i] != null && _soundEffects[i].name == soundEffectName)
                {
                    _soundEffects[i].Play();

                    return;
                }
            }
        }

        /// <summary>
        /// The name is passed to SoundManager.Instance without any check.
        /// </summary>
        private void PlayListedSoundEffect(string soundEffectName) => SoundManager.Instance.PlaySoundEffect(soundEffectName);

        #endregion
    }
}
