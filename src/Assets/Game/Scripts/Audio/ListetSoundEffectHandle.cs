/*
 * Caches the index of a named sound effect so repeated plays skip the name lookup, and looks it up
 * again in Play when the manager was missing or the name unresolved at construction. Because it is
 * a struct, an index resolved in Play is stored only in the instance Play was called on.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// A handle for sound effects to be played.
    /// </summary>
    public struct ListetSoundEffectHandle
    {
        private SoundManager _soundManager;

        private string _soundEffectName;
        private int _soundEffectIdx;

        public ListetSoundEffectHandle(string name)
        {
            _soundManager = SoundManager.Instance;
            _soundEffectName = name;
            if (_soundManager != null)
            {
                _soundEffectIdx = _soundManager.SoundEffectNameToIdx(name);
            }
            else
            {
                // -1 marks an unresolved index; Play keeps retrying the lookup while it stays -1.
                _soundEffectIdx = -1;
            }
        }

        /// <summary>
        /// Markes the <see cref="_soundEffectName"/> for playback.
        /// </summary>
        public void Play()
        {
            if (_soundEffectIdx != -1 && _soundManager != null)
            {
                _soundManager.PlaySoundEffect(_soundEffectIdx);
                return;
            }

            _soundManager = _soundManager ?? SoundManager.Instance;
            if (_soundManager == null)
            {
                return;
            }

            // While the name stays unknown this lookup reruns on every Play call.
            _soundEffectIdx = _soundManager.SoundEffectNameToIdx(_soundEffectName);

            if (_soundEffectIdx != -1)
            {
                _soundManager.PlaySoundEffect(_soundEffectIdx);
            }
        }
    }
}
