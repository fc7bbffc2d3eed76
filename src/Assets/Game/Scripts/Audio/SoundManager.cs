/*
 * Routes sound playback to two player components and keeps the music and sound-effect switches in
 * PlayerPrefs. Awake registers the instance and reads both switches, which default to on when they
 * were never stored. Start then passes the switches to the players, so both players must be
 * assigned in the inspector, and raises EnablingAudioListener before it turns on its own
 * AudioListener. Effects are played directly, by index into the serialized list, or by name, which
 * is first turned into an index. Music is chosen by finding the first area whose puzzle id list
 * contains the given puzzle.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
    /// <summary>
    /// Plays the sound effects and the music themes of the areas; keeps the music/sound switches in the PlayerPrefs.
    /// </summary>
    [DisallowMultipleComponent]
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs keys for the two switches, stored as 1 for on and 0 for off.
        /// </summary>
        private const string MusicOnKey = "MusicOn";
        private const string SfxOnKey = "SfxOn";

        #region Serialized Fields

        [SerializeField]
        private SoundEffectsPlayer _soundEffectsPlayer;

        [SerializeField]
        private MusicThemePlayer _musicThemePlayer;

        [SerializeField]
        private SoundEffect[] _soundEffects;

        [SerializeField]
        private AreaTheme[] _areaThemes;

        #endregion

        #region Private Fields

        /// <summary>
        /// Set in Awake. Instance searches the scene if it is read before Awake has run.
        /// </summary>
        private static SoundManager _instance;

        private bool _musicEnabled;
        private bool _soundEffectsEnabled;

        #endregion

        /// <summary>
        /// Raised just before the SoundManager enables its own AudioListener.
        /// </summary>
        public static event Action EnablingAudioListener;

        /// <summary>
        /// If no SoundManager exists, FindObjectOfType returns null, nothing is cached, and the
        /// next access searches again.
        /// </summary>
        public static SoundManager Instance => _instance != null ? _instance : (_instance = FindObjectOfType<SoundManager>());

        public bool MusicEnabled
        {
            get => _musicEnabled;
            set
            {
                _musicEnabled = value;
                // Saved at once, so the setting persists even if the app is closed right after the
                // change.
                PlayerPrefs.SetInt(MusicOnKey, value ? 1 : 0);
                PlayerPrefs.Save();
                // The player's Enabled setter is only called when its state actually differs from
                // the new value.
                if (_musicThemePlayer.Enabled != value)
                {
                    _musicThemePlayer.Enabled = value;
                }
            }
        }

        public bool SoundEffectsEnabled
        {
            get => _soundEffectsEnabled;
            set
            {
                _soundEffectsEnabled = value;
                PlayerPrefs.SetInt(SfxOnKey, value ? 1 : 0);
                PlayerPrefs.Save();
                _soundEffectsPlayer.Enabled = value;
            }
        }

        public void PlaySoundEffect(SoundEffect soundEffect)
        {
            _soundEffectsPlayer.Play(soundEffect);
        }

        public void PlaySoundEffect(int idx)
        {
            // Out-of-range indices are ignored without error, including the -1 returned by a
            // failed name lookup.
            if (idx >= 0 && idx < _soundEffects.Length)
            {
                _soundEffectsPlayer.Play(_soundEffects[idx]);
            }
        }

        public void PlaySoundEffect(string soundEffectName)
        {
            // An unknown name resolves to -1, which the index overload ignores, so nothing plays.
            PlaySoundEffect(SoundEffectNameToIdx(soundEffectName));
        }

        /// <returns>The index of the listed sound effect with this name, -1 if there is none.</returns>
        public int SoundEffectNameToIdx(string soundEffectName)
        {
            for (int i = 0; i < _soundEffects.Length; i++)
            {
                // Null entries are skipped. If two effects share a name, the first one in the list
                // wins.
                if (_soundEffects[i] != null && _soundEffects[i].name == soundEffectName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Plays the theme of the area the puzzle belongs to: its in-game theme or the one on the map.
        /// </summary>
        public void PlayMusicTheme(long puzzleId, bool inGame)
        {
            // Areas are checked in order and the first one listing the puzzle wins. If no area
            // lists it, no theme is started.
            for (int i = 0; i < _areaThemes.Length; i++)
            {
                if (Array.IndexOf(_areaThemes[i].RelatedPuzzleIds, puzzleId) >= 0)
                {
                    _musicThemePlayer.Play(inGame ? _areaThemes[i].InGame : _areaThemes[i].OnTheMap);
                    return;
                }
            }
        }

        #region Private Methods

        private void Awake()
        {
            _instance = this;
            // A missing key reads as 1, so music and effects are both on at first launch.
            _musicEnabled = PlayerPrefs.GetInt(MusicOnKey, 1) != 0;
            _soundEffectsEnabled = PlayerPrefs.GetInt(SfxOnKey, 1) != 0;
        }

        private void Start()
        {
            // Applies the switches loaded in Awake to the players.
            _soundEffectsPlayer.Enabled = _soundEffectsEnabled;
            _musicThemePlayer.Enabled = _musicEnabled;

            // Handlers run before this component's AudioListener is turned on. The listener is
            // optional and is skipped when absent.
            EnablingAudioListener?.Invoke();
            var audioListener = GetComponent<AudioListener>();
            if (audioListener != null)
            {
                audioListener.enabled = true;
            }
        }

        #endregion
    }
}
