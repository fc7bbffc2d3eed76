/*
 * Keeps a loading-screen music source alive across scene loads and fades it out on request. Awake
 * marks the object DontDestroyOnLoad, applies the stored music toggle and volume, and subscribes
 * to SoundManager.EnablingAudioListener. When that event fires, the object is moved into the Game
 * scene, unsubscribes itself, and turns off its own AudioListener. FadeOut runs a coroutine that
 * lowers the volume to zero and then destroys the object.
 */
using Assets.Game.Scripts.Utilities;
using Assets.Utilities.Audio;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace Assets.Game.Scripts.Audio
{
	[DisallowMultipleComponent, RequireComponent(typeof(AudioSource), typeof(AudioListener))]
    public class LoadingScreenTheme : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField, Range(0.0f, 10.0f)]
        private float _fadeOutDuration = 0.5f;

        [SerializeField]
        private string _volumeParameterName;

        #endregion

        #region Private Fields

        private AudioSource _audioSource;
        private AudioListener _audioListener;

        private string _parameterPrefName;

        #endregion

        /// <summary>
        /// Plays a one-shot clip over the theme unless the "SfxOn" preference exists and is 0. A
        /// missing key counts as on.
        /// </summary>
        public void PlayOnce(AudioClip clip)
        {
            if (PlayerPrefs.HasKey("SfxOn") && PlayerPrefs.GetInt("SfxOn", 1) == 0)
            {
                return;
            }
            if (clip == null)
            {
                return;
            }
            _audioSource.PlayOneShot(clip);
        }

        /// <summary>
        /// Does nothing if Awake has not yet cached the source.
        /// </summary>
        public void FadeOut()
        {
            if (_audioSource == null)
            {
                return;
            }

            StartCoroutine(FadeOutRoutine());
        }

        #region MonoBehaviour

        /// <summary>
        /// DontDestroyOnLoad lets the theme keep playing while the next scene loads.
        /// </summary>
        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
            _audioListener = GetComponent<AudioListener>();
            SoundManager.EnablingAudioListener += SoundManagerOnEnablingAudioListener;

            DontDestroyOnLoad(gameObject);

            if (_audioSource != null)
            {
                // Only an explicit stored 0 stops the music. A missing key leaves the source as it
                // is.
                if (PlayerPrefs.HasKey("MusicOn") && PlayerPrefs.GetInt("MusicOn", 1) == 0)
                {
                    _audioSource.Stop();
                }

                // Builds the key as "pref_" plus the parameter name, the same scheme
                // SerializedAudioMixerParameter uses when it saves, so a matching parameter name
                // reads the value that component stored.
                _parameterPrefName = "pref_" + _volumeParameterName;
                if (PlayerPrefs.HasKey(_parameterPrefName))
                {
                    _audioSource.volume = AudioMath.dBToVolume(PlayerPrefs.GetFloat(_parameterPrefName));
                }
            }
        }

        /// <summary>
        /// Moving the object into a regular scene takes it out of DontDestroyOnLoad, so it is
        /// unloaded with that scene. The handler unsubscribes itself, so it runs once.
        /// </summary>
        private void SoundManagerOnEnablingAudioListener()
        {
            SceneManager.MoveGameObjectToScene(gameObject, SceneManager.GetSceneByBuildIndex((int)GameScenes.Game));
            SoundManager.EnablingAudioListener -= SoundManagerOnEnablingAudioListener;
            if (_audioListener != null)
            {
                // Unity expects a single active AudioListener, so this one is turned off.
                _audioListener.enabled = false;
            }
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Linear fade from the volume at the moment of the call. Example: start 0.8, duration 0.5,
        /// elapsed 0.25 gives time 0.5 and volume 0.4. With a duration of 0 the loop is skipped and
        /// the object is destroyed at once.
        /// </summary>
        private System.Collections.IEnumerator FadeOutRoutine()
        {
            float startVolume = _audioSource.volume;
            float t = 0f;
            while (t < _fadeOutDuration)
            {
                t += Time.deltaTime;
                float time = t / _fadeOutDuration;
                // The clamp makes the last step land exactly on zero instead of going negative.
                time = time > 1f ? 1f : time;
                float timeTo = 1f - time;
                _audioSource.volume = timeTo * startVolume;
                yield return new WaitForEndOfFrame();
            }

            Destroy(gameObject);
        }

        #endregion
    }
}
