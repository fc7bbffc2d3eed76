/*
 * Exposes one AudioMixer parameter as a clamped Value that is stored in PlayerPrefs under "pref_"
 * plus the parameter name. Reading or writing Value, or Start, runs Init the first time. Init
 * loads the stored value, or the default when none is stored, and pushes it to the mixer.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Game.Scripts.Audio
{
	public class SerializedAudioMixerParameter : MonoBehaviour
    {
        public float Value
        {
            get
            {
                if (!_initialized)
                {
                    Init();
                }

                return _value;
            }

            // Clamps to the configured range, saves immediately and applies it. Example: range
            // 0..1 and input 1.4 store 1.
            set
            {
                if (!_initialized)
                {
                    Init();
                }

                _value = Mathf.Clamp(value, _minValue, _maxValue);
                PlayerPrefs.SetFloat(_parameterPrefName, _value);
                PlayerPrefs.Save();
                _mixer?.SetFloat(_parameterName, _value);
            }
        }

        /// <summary>
        /// The loaded value is not clamped, so a stored value outside the range is applied as is.
        /// </summary>
        private void Init()
        {
            _parameterPrefName = "pref_" + _parameterName;
            _value = PlayerPrefs.GetFloat(_parameterPrefName, _defaultValue);
            _mixer?.SetFloat(_parameterName, _value);
            _initialized = true;
        }

        #region Serialized Fields

        [SerializeField]
        private AudioMixer _mixer;

        [SerializeField]
        private string _parameterName;

        [SerializeField]
        private float _defaultValue;

        [SerializeField]
        private float _minValue;

        [SerializeField]
        private float _maxValue = 1f;

        #endregion

        #region Private Fields

        private float _value;
        private string _parameterPrefName;

        private bool _initialized;

        #endregion

        private void Start()
        {
            if (!_initialized)
            {
                Init();
            }
        }
    }
}
