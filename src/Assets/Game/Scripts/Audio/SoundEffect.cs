/*
 * A sound effect asset: a set of clip variants with one volume, played through
 * SoundManager.Instance. The manager is cached on the first Play where it is found.
 */
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Audio
{
	[CreateAssetMenu(fileName = "SoundEffect", menuName = "Audio/SoundEffect", order = 1)]
	public class SoundEffect : ScriptableObject
	{
		#region Serialized Fields

		[SerializeField]
		private AudioClip[] _audioClips;

		[SerializeField, Range(0f, 1f)]
		private float _volume = 1f;

		#endregion

		/// <summary>
		/// Each read can pick a different clip. The integer Random.Range excludes its upper bound,
		/// so every index is reachable and none is out of range.
		/// </summary>
		public AudioClip AudioClip => _audioClips.Length == 0 ? null : _audioClips[_audioClips.Length == 1 ? 0 : UnityEngine.Random.Range(0, _audioClips.Length)];

		public float Volume => _volume;

		public void Play()
		{
			_soundManager = _soundManager ?? SoundManager.Instance;
			if (_soundManager == null)
			{
				return;
			}

			_soundManager.PlaySoundEffect(this);
		}

		/// <summary>
		/// NonSerialized keeps the cached manager out of the saved asset.
		/// </summary>
		[NonSerialized]
		private SoundManager _soundManager;
	}
}
