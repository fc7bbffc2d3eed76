/*
 * Plays MusicTheme assets through three groups: the main theme and two ambient loops. Each group
 * owns a main AudioSource and a temp AudioSource added in Awake. Play(theme) starts a delayed
 * coroutine that stops any running fades. It then swaps clips instantly while disabled, fades out
 * for a null theme, or starts one crossfade coroutine per group. A group crossfades between two
 * clips by fading the temp source in and then swapping the two sources. For the same clip it
 * morphs volume or variation settings. LateUpdate drives the ambient groups' noise volumes while
 * the player is enabled.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace Assets.Game.Scripts.Audio
{
	public class MusicThemePlayer : MonoBehaviour
    {
        #region Serialized Fields

		[SerializeField, Range(0, 5)]
		private float _fadeDelay = 1f;
		[SerializeField, Range(0.1f, 5)]
		private float _fadeDuration = 1f;
		
		[SerializeField]
        private AudioMixerGroup _outputAudioMixerGroup;

        #endregion

        /// <summary>
        /// Resuming or pausing applies to all three groups. Unity coroutines keep running while the
        /// sources are paused.
        /// </summary>
        public bool Enabled
		{
			get
			{
				return _enabled;
			}

			set
			{
				if (value)
				{
					_mainTheme.Play();
					_ambient0.Play();
					_ambient1.Play();
				}
				else
				{
					_mainTheme.Pause();
					_ambient0.Pause();
					_ambient1.Pause();
				}

				_enabled = value;
			}
		}

		/// <summary>
		/// A new request cancels a pending one that has not yet started its fades.
		/// </summary>
		public void Play(MusicTheme theme)
		{
			if (_delayCoroutine != null)
			{
				StopCoroutine(_delayCoroutine);
			}

			_delayCoroutine = StartCoroutine(DelayFadeTo(theme));
		}

		private IEnumerator DelayFadeTo(MusicTheme theme)
		{
			// The delay only applies while enabled. A disabled player acts on the request
			// immediately.
			if (_enabled)
			{
				yield return new WaitForSeconds(_fadeDelay);
			}

			// Stops fades still running from an earlier theme before starting new ones on the same
			// groups.
			for (int i = 0; i < _fadeCoroutine.Length; i++)
			{
				if (_fadeCoroutine[i] != null)
				{
					StopCoroutine(_fadeCoroutine[i]);
					_fadeCoroutine[i] = null;
				}
			}

			// While disabled nothing is audible, so clips are swapped directly without fading.
			// They start when Enabled is set to true.
			if (!_enabled && theme != null)
			{
				_mainTheme.Set(theme.MainThemeLoop, theme.MainThemeVolume, null);
				MusicTheme.VolumeVariationHandle ambient0Handle = theme.Ambient0UseConstantVolume ? null : theme.Ambient0VolumeVariation.CreateVolumeVariationHandle();
				_ambient0.Set(theme.AmbientLoop0, theme.Ambient0Volume, ambient0Handle);
				MusicTheme.VolumeVariationHandle ambient1Handle = theme.Ambient1UseConstantVolume ? null : theme.Ambient1VolumeVariation.CreateVolumeVariationHandle();
				_ambient1.Set(theme.AmbientLoop1, theme.Ambient1Volume, ambient1Handle);
			}
			else if (theme == null)
			{
				_fadeCoroutine[0] = StartCoroutine(FadeOut(() =>
				{
					_fadeCoroutine[0] = null;
				}));
			}
			else
			{
				// Each slot is reset by its completion callback, so a non-null slot means that
				// group's fade is still running.
				_fadeCoroutine[0] = StartCoroutine(_mainTheme.FadeFromTo(theme.MainThemeLoop, theme.MainThemeVolume, null,
					_fadeDuration, () =>
					{
						_fadeCoroutine[0] = null;
					}));
				MusicTheme.VolumeVariationHandle ambient0Handle = theme.Ambient0UseConstantVolume ? null : theme.Ambient0VolumeVariation.CreateVolumeVariationHandle();
				_fadeCoroutine[1] = StartCoroutine(_ambient0.FadeFromTo(theme.AmbientLoop0, theme.Ambient0Volume, ambient0Handle,
					_fadeDuration, () =>
					{
						_fadeCoroutine[1] = null;
					}));
				MusicTheme.VolumeVariationHandle ambient1Handle = theme.Ambient1UseConstantVolume ? null : theme.Ambient1VolumeVariation.CreateVolumeVariationHandle();
				_fadeCoroutine[2] = StartCoroutine(_ambient1.FadeFromTo(theme.AmbientLoop1, theme.Ambient1Volume, ambient1Handle,
					_fadeDuration, () =>
					{
						_fadeCoroutine[2] = null;
					}));
			}
			
			_delayCoroutine = null;
		}

		/// <summary>
		/// A disabled player clears at once. Otherwise all three main volumes fall linearly from
		/// their current values to 0 over _fadeDuration, and then the groups are cleared.
		/// </summary>
		private IEnumerator FadeOut(Action done)
		{
			if (!_enabled)
			{
				_mainTheme.Clear();
				_ambient0.Clear();
				_ambient1.Clear();
			}
			else
			{
				var mainThemeVolume = _mainTheme.MainVolume;
				var ambient0Volume = _ambient0.MainVolume;
				var ambient1Volume = _ambient1.MainVolume;
				var time = 0f;
				while (time < _fadeDuration)
				{
					time += Time.deltaTime;
					var t = time / _fadeDuration;
					if (t >= 1f)
					{
						t = 1f;
					}

					var oppositeT = 1f - t;
					_mainTheme.MainVolume = mainThemeVolume * oppositeT;
					_ambient0.MainVolume = ambient0Volume * oppositeT;
					_ambient1.MainVolume = ambient1Volume * oppositeT;
					yield return new WaitForEndOfFrame();
				}
				_mainTheme.Clear();
				_ambient0.Clear();
				_ambient1.Clear();
			}
			
			done();
		}

		#region Private Fields

		private AudioSourcesGroup _mainTheme;
		private AudioSourcesGroup _ambient0;
		private AudioSourcesGroup _ambient1;

		private bool _enabled;

		private Coroutine _delayCoroutine;
		private Coroutine[] _fadeCoroutine;

		private Coroutine _ambient0VolumeControlCoroutine;
		private Coroutine _ambient1VolumeControlCoroutine;

		#endregion

		#region Private Methods

		/// <summary>
		/// Raises the delay to at least the fade duration. Example: delay 0.5 and duration 1 become
		/// delay 1.
		/// </summary>
		private void Awake()
		{
			if (_fadeDelay < _fadeDuration)
				_fadeDelay = _fadeDuration;

			_mainTheme = new AudioSourcesGroup(AddNewAudioSource(true), AddNewAudioSource(true));
			_ambient0 = new AudioSourcesGroup(AddNewAudioSource(false), AddNewAudioSource(false));
			_ambient1 = new AudioSourcesGroup(AddNewAudioSource(false), AddNewAudioSource(false));

			// One slot per group: 0 for the main theme, 1 and 2 for the ambient loops.
			_fadeCoroutine = new Coroutine[3];
		}

		/// <summary>
		/// Only the ambient groups need this, because the main theme is always set with a null
		/// handle.
		/// </summary>
		private void LateUpdate()
		{
			if (!_enabled)
			{
				return;
			}

			_ambient0.UpdateVariationHandles();
			_ambient1.UpdateVariationHandles();
		}

		private AudioSource AddNewAudioSource(bool isMainTheme)
		{
			var source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.loop = true;
			// In Unity a lower number means higher priority, so the main theme wins over ambients
			// when voices run short.
			source.priority = isMainTheme ? 128 : 160;
			if (_outputAudioMixerGroup != null)
			{
				source.outputAudioMixerGroup = _outputAudioMixerGroup;
			}

			return source;
		}

		#endregion

		/// <summary>
		/// Two sources per group let an incoming clip fade in while the outgoing one fades out.
		/// After a crossfade the roles swap.
		/// </summary>
		private class AudioSourcesGroup
		{
			/// <summary>
			/// The source volume is this value times the handle's current volume. Example: 1 times
			/// 0.3 gives 0.3. With no clip only the stored value changes.
			/// </summary>
			public float MainVolume
			{
				get { return _mainVolume; }
				set
				{
					_mainVolume = value;
					if (_mainSource.clip == null)
					{
						return;
					}

					float volume = _mainVolume;
					if (_mainSourceVolumeVariationHandle != null)
					{
						volume *= _mainSourceVolumeVariationHandle.Volume;
					}

					_mainSource.volume = volume;
				}
			}

			private float TempVolume
			{
				get { return _tempVolume; }
				set
				{
					_tempVolume = value;
					if (_tempSource.clip == null)
					{
						return;
					}

					float volume = _tempVolume;

					if (_tempSourceVolumeVariationHandle != null)
					{
						volume *= _tempSourceVolumeVariationHandle.Volume;
					}

					_tempSource.volume = volume;
				}
			}

			#region Private Fields

			private AudioSource _mainSource;
			private AudioSource _tempSource;
			private MusicTheme.VolumeVariationHandle _mainSourceVolumeVariationHandle;
			private MusicTheme.VolumeVariationHandle _tempSourceVolumeVariationHandle;

			private float _mainVolume;
			private float _tempVolume;

			/// <summary>
			/// Both flags start true, so the first Play after Set or Clear starts the clip instead
			/// of unpausing.
			/// </summary>
			private bool _isPlaying = true;
			private bool _paused = true;

			#endregion
			
			public AudioSourcesGroup(AudioSource mainSource, AudioSource tempSource)
			{
				_mainSource = mainSource;
				_tempSource = tempSource;
			}

			/// <summary>
			/// Resumes from the paused position only if the clip was already started. After Set or
			/// Clear, _isPlaying is false, so it calls Play and marks the clip started.
			/// </summary>
			public void Play()
			{
				if (_mainSource.clip != null)
				{
					if (_paused && _isPlaying)
					{
						_mainSource.UnPause();
					}
					else
					{
						_mainSource.Play();
						_isPlaying = true;
					}
				}

				if (_tempSource.clip != null)
				{
					_tempSource.UnPause();
				}

				_paused = false;
			}

			public void Pause()
			{
				if (_mainSource.clip != null)
				{
					_mainSource.Pause();
				}

				// Only a temp source that is actually playing, that is during a crossfade, is
				// paused.
				if (_tempSource.clip != null && _tempSource.isPlaying)
				{
					_tempSource.Pause();
				}

				_paused = true;
			}

			/// <summary>
			/// Stops both sources and resets clips, volumes and handles, leaving the group silent
			/// and empty.
			/// </summary>
			public void Clear()
			{
				if (_mainSource.clip != null)
				{
					_mainSource.Stop();
				}
				_mainSource.clip = null;
				_mainSource.volume = _mainVolume = 0;
				_mainSourceVolumeVariationHandle = null;

				if (_tempSource.clip != null)
				{
					_tempSource.Stop();
				}
				_tempSource.clip = null;
				_tempSource.volume = _tempVolume = 0;
				_tempSourceVolumeVariationHandle = null;

				_paused = false;
				_isPlaying = false;
			}

			/// <summary>
			/// Runs each frame from LateUpdate. It reapplies base volume times noise volume for
			/// both sources so the level follows the noise. Skipped while paused.
			/// </summary>
			public void UpdateVariationHandles()
			{
				if (_paused)
				{
					return;
				}

				if (_mainSourceVolumeVariationHandle != null)
				{
					_mainSourceVolumeVariationHandle.Update();
					_mainSource.volume = _mainVolume * _mainSourceVolumeVariationHandle.Volume;
				}

				if (_tempSourceVolumeVariationHandle != null)
				{
					_tempSourceVolumeVariationHandle.Update();
					_tempSource.volume = _tempVolume * _tempSourceVolumeVariationHandle.Volume;
				}
			}

			/// <summary>
			/// Instant switch with no fade. With a handle the base volume is 1, so the handle's
			/// range alone sets the level.
			/// </summary>
			public void Set(AudioClip audioClip, float volume, MusicTheme.VolumeVariationHandle handle)
			{
				_mainSource.Stop();
				_mainSource.clip = audioClip;
				_mainSourceVolumeVariationHandle = handle;
				MainVolume = handle == null ? volume : 1f;

				_tempSource.Stop();
				_tempSource.clip = null;
				TempVolume = 0f;
				_tempSourceVolumeVariationHandle = null;

				_paused = false;
				_isPlaying = false;
			}

			/// <summary>
			/// Coroutine used for theme changes. A handle forces the target base volume to 1,
			/// because the variation range then supplies the level. The same clip keeps playing and
			/// only its volume settings are morphed. A different clip is crossfaded on the temp
			/// source.
			/// </summary>
			public IEnumerator FadeFromTo(AudioClip audioClip, float volume, MusicTheme.VolumeVariationHandle handle, float duration, Action done)
			{
				if (handle != null)
				{
					volume = 1f;
				}

				if (audioClip == _mainSource.clip)
				{
					if (_mainSourceVolumeVariationHandle == null && handle == null)
					{
						// Skips the fade when the volume already differs by 0.001 or less.
						if (Math.Abs(volume - _mainVolume) > 0.001f)
						{
							float startVolume = _mainVolume;
							float t = 0f;
							while (t < duration)
							{
								t += Time.deltaTime;
								float time = t / duration;
								if (time > 1f)
								{
									time = 1f;
								}

								MainVolume = Mathf.Lerp(startVolume, volume, time);
								yield return new WaitForEndOfFrame();
							}
						}
					}
					else if (_mainSourceVolumeVariationHandle != null && handle != null)
					{
						// The handle object stays the same. Its parameters move from the cloned
						// start toward the new handle's. The new handle itself is never stored.
						_mainVolume = 1f;
						MusicTheme.VolumeVariationHandle startHandle = _mainSourceVolumeVariationHandle.Clone();
						float t = 0f;
						while (t < duration)
						{
							t += Time.deltaTime;
							float time = t / duration;
							if (time > 1f)
							{
								time = 1f;
							}

							_mainSourceVolumeVariationHandle.Lerp(startHandle, handle, time);
							yield return new WaitForEndOfFrame();
						}
					}
					else if (_mainSourceVolumeVariationHandle != null && handle == null)
					{
						// Collapses the noise range to 1 while the base volume moves from 1 to the
						// constant target, then drops the handle.
						MusicTheme.VolumeVariationHandle startHandle = _mainSourceVolumeVariationHandle.Clone();
						float t = 0f;
						while (t < duration)
						{
							t += Time.deltaTime;
							float time = t / duration;
							if (time > 1f)
							{
								time = 1f;
							}

							_mainSourceVolumeVariationHandle.LerpToSingleVolumeValue(startHandle, 1f, time);
							MainVolume = Mathf.Lerp(1f, volume, time);
							yield return new WaitForEndOfFrame();
						}

						_mainSourceVolumeVariationHandle = null;
					}
					else if (_mainSourceVolumeVariationHandle == null && handle != null)
					{
						// A clone collapsed to a single value of 1 starts without noise, then
						// widens to the new range while the base volume moves to 1.
						_mainSourceVolumeVariationHandle = handle.Clone();
						_mainSourceVolumeVariationHandle.LerpToVolumeRange(1f, handle, 0f);
						float startVolume = _mainVolume;
						float t = 0f;
						while (t < duration)
						{
							t += Time.deltaTime;
							float time = t / duration;
							if (time > 1f)
							{
								time = 1f;
							}

							_mainSourceVolumeVariationHandle.LerpToVolumeRange(1f, handle, time);
							MainVolume = Mathf.Lerp(startVolume, volume, time);
							yield return new WaitForEndOfFrame();
						}
					}
				}
				else
				{
					// The new clip starts silent and only rises as the loop fades it in.
					_tempSource.clip = audioClip;
					_tempSource.enabled = true;
					_tempSource.volume = 0f;
					_tempSource.Play();

					_tempSourceVolumeVariationHandle = handle;

					float startVolume = _mainVolume;
					float t = 0f;
					while (t < duration)
					{
						t += Time.deltaTime;
						float time = t / duration;
						if (time > 1f)
						{
							time = 1f;
						}

						// Example: start 0.5, target 0.8, halfway gives main 0.25 and temp 0.4.
						float oppositeT = 1f - time;
						MainVolume = startVolume * oppositeT;
						TempVolume = volume * time;
						yield return new WaitForEndOfFrame();
					}

					// After the swap the faded-in source becomes main with its handle and volume.
					// The old main is stopped and emptied for the next crossfade.
					var swap = _mainSource;
					_mainSource = _tempSource;
					_tempSource = swap;

					_mainSourceVolumeVariationHandle = _tempSourceVolumeVariationHandle;
					_mainVolume = _tempVolume;

					_tempSource.Stop();
					_tempSource.clip = null;
					_tempSource.volume = _tempVolume = 0f;
					_tempSourceVolumeVariationHandle = null;
				}

				done();
			}
		}
	}
}
