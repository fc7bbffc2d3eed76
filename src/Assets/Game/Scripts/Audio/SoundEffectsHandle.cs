/*
 * Plays SoundEffect assets set in the inspector by index. Play() uses the first one.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
	public class SoundEffectsHandle : MonoBehaviour
    {
        public void Play()
        {
            if (_soundEffect.Length == 0)
            {
                return;
            }

            _soundEffect[0].Play();
        }

        public void Play(Int32 idx)
        {
            if (_soundEffect.Length == 0)
            {
                return;
            }

            // An out-of-range index logs a warning instead of throwing.
            if (idx < 0 || idx > _soundEffect.Length - 1)
            {
                Debug.LogWarning("idx is out of range!", this);
                return;
            }

            _soundEffect[idx].Play();
        }

        #region Serialized Fields

        [SerializeField]
        private SoundEffect[] _soundEffect;

        #endregion
    }
}
