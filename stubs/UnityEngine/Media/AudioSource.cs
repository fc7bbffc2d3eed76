// Stand-in for Unity's AudioSource (UnityEngine engine stand-in): playback state only; a clip "plays" for its length in game time.
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Plays no sound; Play and PlayOneShot on an inactive or disabled source return silently,
    /// where Unity logs a warning.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private AudioClip _clip;
        private float _volume = 1f;
        private bool _loop;
        private bool _playOnAwake = true;
        private int _priority = 128;
        private AudioMixerGroup _outputAudioMixerGroup;
        private bool _playing;
        private bool _paused;
        private float _time;
        private float _oneShotsLeft;

        public AudioClip clip
        {
            get => _clip;
            set => _clip = value;
        }

        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        public bool loop
        {
            get => _loop;
            set => _loop = value;
        }

        public bool playOnAwake
        {
            get => _playOnAwake;
            set => _playOnAwake = value;
        }

        public int priority
        {
            get => _priority;
            set => _priority = Mathf.Clamp(value, 0, 256);
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get => _outputAudioMixerGroup;
            set => _outputAudioMixerGroup = value;
        }

        public bool isPlaying => !_paused && (_playing || _oneShotsLeft > 0f);

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            _playing = _clip != null;
            _paused = false;
            _time = 0f;
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _time = 0f;
            _oneShotsLeft = 0f;
        }

        public void Pause() => _paused = true;

        public void UnPause() => _paused = false;

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _oneShotsLeft = Mathf.Max(_oneShotsLeft, clip.length);
        }

        private void OnEnable()
        {
            if (_playOnAwake && _clip != null) Play();
        }

        private void OnDisable() => Stop();

        private void Update()
        {
            if (_paused) return;
            // Advances on scaled time, so a timeScale of 0 freezes playback; Unity's audio ignores
            // timeScale.
            float dt = Time.deltaTime;
            _oneShotsLeft = Mathf.Max(0f, _oneShotsLeft - dt);
            if (!_playing) return;
            _time += dt;
            float length = _clip != null ? _clip.length : 0f;
            if (_time < length) return;
            if (_loop && length > 0f) _time %= length;
            else if (!_loop) Stop();
        }
    }
}
