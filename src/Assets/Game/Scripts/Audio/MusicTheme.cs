/*
 * Defines a music theme asset: one main loop and two ambient loops, each with a volume. Each
 * ambient loop can use either a constant volume or a Perlin-noise volume variation. A
 * VolumeVariation holds the editable settings. CreateVolumeVariationHandle snapshots them into a
 * VolumeVariationHandle, with offsets picked at random, so each handle follows its own noise path.
 * MusicThemePlayer calls Update on a handle every frame to refresh Volume. It uses Lerp,
 * LerpToSingleVolumeValue and LerpToVolumeRange to morph a handle's parameters during crossfades.
 */
using System;
using Assets.Utilities.Audio.Attributes;
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
	[CreateAssetMenu(fileName = "MusicTheme", menuName = "Audio/MusicTheme", order = 1)]
	public class MusicTheme : ScriptableObject
	{
		[Serializable]
		public struct FloatRange
		{
			public float From;
			public float To;
			/// <summary>
			/// A reversed range returns To instead of a random value. Otherwise the value is drawn
			/// between From and To, inclusive.
			/// </summary>
			public float GetRandomValue()
			{
				if (From > To)
				{
					return To;
				}

				return UnityEngine.Random.Range(From, To);
			}
		}

		[Serializable]
		public class VolumeVariation
		{
			public FloatRange XTimeOffsetRange;
			public FloatRange YTimeOffsetRange;
			[Range(0f, 100f)]
			public float XTimeScale;
			[Range(0f, 100f)]
			public float YTimeScale;
			[AudioValue]
			public float MinVolume;
			[AudioValue]
			public float MaxVolume;

			/// <summary>
			/// Samples noise at the scaled coordinates and maps it into MinVolume..MaxVolume.
			/// Example: Min 0.2, Max 0.6, noise 0.5 gives 0.4.
			/// </summary>
			public float GetVolume(float x, float y = 0f)
			{
				float t = Mathf.PerlinNoise(x * XTimeScale, y * YTimeScale);
				// The clamp keeps the result inside the configured volume range.
				t = t > 1f ? 1f : t < 0f ? 0f : t;

				return MinVolume + t * (MaxVolume - MinVolume);
			}

			public VolumeVariationHandle CreateVolumeVariationHandle()
			{
				return new VolumeVariationHandle(this);
			}
		}

		/// <summary>
		/// A runtime copy of a VolumeVariation plus its current volume. Changing the asset after
		/// creation does not affect an existing handle.
		/// </summary>
		public class VolumeVariationHandle
		{
			/// <summary>
			/// Stays 0 until Update is first called.
			/// </summary>
			public float Volume { get { return _volume; } }

			#region Private Fields

			private float _xOffset;
			private float _yOffset;
			private float _xTimeScale;
			private float _yTimeScale;
			private float _minVolume;
			private float _maxVolume;
			private float _volume;

			#endregion

			#region Constructors

			/// <summary>
			/// Used only by Clone, which fills every field itself.
			/// </summary>
			private VolumeVariationHandle() {}

			public VolumeVariationHandle(VolumeVariation volumeVariation)
			{
				_xOffset = volumeVariation.XTimeOffsetRange.GetRandomValue();
				_yOffset = volumeVariation.YTimeOffsetRange.GetRandomValue();
				_xTimeScale = volumeVariation.XTimeScale;
				_yTimeScale = volumeVariation.YTimeScale;
				_minVolume = volumeVariation.MinVolume;
				_maxVolume = volumeVariation.MaxVolume;
			}

			#endregion

			/// <summary>
			/// Copies all seven fields, including the current volume, so the clone can serve as a
			/// fixed starting point for Lerp.
			/// </summary>
			public VolumeVariationHandle Clone()
			{
				return new VolumeVariationHandle
				{
					_xOffset = _xOffset,
					_yOffset = _yOffset,
					_xTimeScale = _xTimeScale,
					_yTimeScale = _yTimeScale,
					_minVolume = _minVolume,
					_maxVolume = _maxVolume,
					_volume = _volume
				};
			}

			/// <summary>
			/// Advances the noise by Time.time. The offsets shift where each handle samples, so two
			/// handles from the same settings still differ.
			/// </summary>
			public void Update()
			{
				float t = Time.time;
				float volume = Mathf.PerlinNoise(t * _xTimeScale + _xOffset, t * _yTimeScale + _yOffset);
				volume = volume > 1f ? 1f : volume < 0f ? 0f : volume;
				_volume = _minVolume + volume * (_maxVolume - _minVolume);
			}

			/// <summary>
			/// Interpolates the parameters only. The audible Volume changes on the next Update.
			/// </summary>
			public void Lerp(VolumeVariationHandle a, VolumeVariationHandle b, float t)
			{
				_xOffset = Mathf.Lerp(a._xOffset, b._xOffset, t);
				_yOffset = Mathf.Lerp(a._yOffset, b._yOffset, t);
				_xTimeScale = Mathf.Lerp(a._xTimeScale, b._xTimeScale, t);
				_yTimeScale = Mathf.Lerp(a._yTimeScale, b._yTimeScale, t);
				_minVolume = Mathf.Lerp(a._minVolume, b._minVolume, t);
				_maxVolume = Mathf.Lerp(a._maxVolume, b._maxVolume, t);
			}

			/// <summary>
			/// As t goes to 1, min and max both converge on volume, so the noise stops changing the
			/// level.
			/// </summary>
			public void LerpToSingleVolumeValue(VolumeVariationHandle a, float volume, float t)
			{
				_minVolume = Mathf.Lerp(a._minVolume, volume, t);
				_maxVolume = Mathf.Lerp(a._maxVolume, volume, t);
			}
			
			/// <summary>
			/// The reverse morph: starts with min and max both equal to volume and spreads them to
			/// b's range as t reaches 1.
			/// </summary>
			public void LerpToVolumeRange(float volume, VolumeVariationHandle b, float t)
			{
				_minVolume = Mathf.Lerp(volume, b._minVolume, t);
				_maxVolume = Mathf.Lerp(volume, b._maxVolume, t);
			}

			#region Equals
			
			/// <summary>
			/// Null-safe value comparison. Two nulls are equal; one null is not equal to anything.
			/// </summary>
			public static bool operator ==(VolumeVariationHandle a, VolumeVariationHandle b)
			{
				if (ReferenceEquals(a, b))
				{
					return true;
				}

				if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
					return false;

				return a.Equals(b);
			}

			public static bool operator !=(VolumeVariationHandle a, VolumeVariationHandle b)
			{
				return !(a == b);
			}

			public override bool Equals(object obj)
			{
				if (obj is null)
				{
					return false;
				}

				if (ReferenceEquals(this, obj))
				{
					return true;
				}

				// Requires the exact same runtime type before comparing fields.
				return obj.GetType() == GetType() && Equals((VolumeVariationHandle) obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					var hashCode = _xOffset.GetHashCode();
					hashCode = (hashCode * 397) ^ _yOffset.GetHashCode();
					hashCode = (hashCode * 397) ^ _xTimeScale.GetHashCode();
					hashCode = (hashCode * 397) ^ _yTimeScale.GetHashCode();
					hashCode = (hashCode * 397) ^ _minVolume.GetHashCode();
					hashCode = (hashCode * 397) ^ _maxVolume.GetHashCode();
					hashCode = (hashCode * 397) ^ _volume.GetHashCode();
					return hashCode;
				}
			}
			
			/// <summary>
			/// Compares every field, including the current volume.
			/// </summary>
			protected bool Equals(VolumeVariationHandle other)
			{
				return _xOffset.Equals(other._xOffset) && _yOffset.Equals(other._yOffset) && _xTimeScale.Equals(other._xTimeScale) && _yTimeScale.Equals(other._yTimeScale) && _minVolume.Equals(other._minVolume) && _maxVolume.Equals(other._maxVolume) && _volume.Equals(other._volume);
			}

			#endregion
		}

		#region Public Properties

		public AudioClip MainThemeLoop => _mainThemeLoop;
		public float MainThemeVolume => _mainThemeVolume;

		public AudioClip AmbientLoop0 => _ambientLoop0;
		/// <summary>
		/// When true, MusicThemePlayer uses Ambient0Volume and ignores Ambient0VolumeVariation.
		/// </summary>
		public bool Ambient0UseConstantVolume => _ambient0UseConstantVolume;
		public float Ambient0Volume => _ambient0Volume;
		public VolumeVariation Ambient0VolumeVariation => _ambient0VolumeVariation;

		public AudioClip AmbientLoop1 => _ambientLoop1;
		public bool Ambient1UseConstantVolume => _ambient1UseConstantVolume;
		public float Ambient1Volume => _ambient1Volume;
		public VolumeVariation Ambient1VolumeVariation => _ambient1VolumeVariation;

		#endregion

		#region Serialized Fields

		[SerializeField]
		private AudioClip _mainThemeLoop;
		[SerializeField, Range(0f, 1f)]
		private float _mainThemeVolume = 0.5f;

		[SerializeField]
		private AudioClip _ambientLoop0;
		[SerializeField]
		private bool _ambient0UseConstantVolume = true;
		[SerializeField, Range(0f, 1f)]
		private float _ambient0Volume = 0.5f;
		[SerializeField]
		private VolumeVariation _ambient0VolumeVariation;

		[SerializeField]
		private AudioClip _ambientLoop1;
		[SerializeField]
		private bool _ambient1UseConstantVolume = true;
		[SerializeField, Range(0f, 1f)]
		private float _ambient1Volume = 0.5f;
		[SerializeField]
		private VolumeVariation _ambient1VolumeVariation;

		#endregion
	}
}
