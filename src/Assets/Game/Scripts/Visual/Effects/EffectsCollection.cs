/*
 * A lazily created singleton that owns pools of short-lived effect prefabs and also drives single
 * scene instances of map effects. Init builds one pool per assigned prefab, and each pooled Play
 * method takes an object from its pool and plays it at a position. Map effects are activated and
 * played in place. After a snapshot restore, every pool has StoreAll called on it. The static
 * _quitting flag stops the Instance getter from building a new object while the application shuts
 * down.
 */
using Assets.Game.Scripts.GameLogic;
using Assets.Utilities.Pool;
using System;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
	[DisallowMultipleComponent]
	public class EffectsCollection : MonoBehaviour
	{
		/// <summary>
		/// The one live collection. Awake sets it, and OnDestroy clears it when the application is
		/// not quitting.
		/// </summary>
		private static EffectsCollection _instance;
		/// <summary>
		/// Static, so it stays set after OnApplicationQuit and makes Instance return null from then
		/// on.
		/// </summary>
		private static bool _quitting = false;

		/// <summary>
		/// Prefabs for pooled effects. An unassigned entry gets no pool, so its Play method does
		/// nothing.
		/// </summary>
		[Header("In Game")]
		[SerializeField] private PuzzleTileVaporizeEffect _babySeedVaporizeEffect;
		[SerializeField] private IceVaporizeEffect _blobVaporizeEffect;
		[SerializeField] private CherryCollectEffect _cherryCollectEffect;
		[SerializeField] private PuzzleTileVaporizeEffect _cherryVaporizeEffect;
		[SerializeField] private DuplicateFailEffect _duplicateFailEffect;
		[SerializeField] private GrassParticleEffect _grassParticleEffect;
		[SerializeField] private IceVaporizeEffect _iceVaporizeEffect;
		[SerializeField] private SpeedSparkleParticleEffect _mouseClickParticlesEffect;
		[SerializeField] private PoofCloudParticleEffect _puzzleTileAppearClouds;
		[SerializeField] private SpeedSparkleParticleEffect _puzzleTileAppearSpeedSparkles;
		[SerializeField] private PuzzleTileVaporizeEffect _puzzleTileVaporizeEffect;
		[SerializeField] private SpeedSparkleParticleEffect _snapshotAppearParticlesEffect;
		[SerializeField] private StarParticleEffect _starParticleEffect;

		[Space]
		[SerializeField] private WellDoneEffect _wellDoneEffectInstance;

		/// <summary>
		/// These are scene instances that are played directly rather than pooled. Each Play method
		/// activates the instance before playing it.
		/// </summary>
		[Header("Map")]
		[SerializeField] private CloudParticleEffect _cloudParticleEffectInstance;
		[SerializeField] private GlitterParticleEffect _glitterParticleEffectInstance;
		[SerializeField] private GrassParticleEffect _grassParticleEffectInstance;
		[SerializeField] private LavaSmokeParticles _lavaSmokeParticlesInstance;
		[SerializeField] private LavaSparkleParticles _lavaSparkleParticlesInstance;
		[SerializeField] private PuzzleChosenEffect _puzzleChosenEffectInstance;
		[SerializeField] private PuzzleFinishedEffect _puzzleFinishedEffectInstance;
		[SerializeField] private Color _puzzleFinishedGrassParticleColor;

		/// <summary>
		/// Created in Init, one per prefab above. A pool stays null when its prefab is unassigned.
		/// </summary>
		private GameObjectsPool _babySeedVaporizeEffectPool;
		private GameObjectsPool _blobVaporizeEffectPool;
		private GameObjectsPool _cherryCollectEffectPool;
		private GameObjectsPool _cherryVaporizeEffectPool;
		private GameObjectsPool _duplicateFailEffectPool;
		private GameObjectsPool _grassParticleEffectPool;
		private GameObjectsPool _iceVaporizeEffectPool;
		private GameObjectsPool _puzzleTileAppearCloudsPool;
		private GameObjectsPool _puzzleTileAppearSpeedSparklesPool;
		private GameObjectsPool _puzzleTileVaporizeEffectPool;
		private GameObjectsPool _snapshotAppearParticlesEffectPool;
		private GameObjectsPool _starParticleEffectPool;

		/// <summary>
		/// Guards Init, which both Awake and the Instance getter can reach, so pools are built
		/// once.
		/// </summary>
		private bool _initialized;


		public static EffectsCollection Instance
		{
			get
			{
				if (_quitting)
				{
					return null;
				}

				if (_instance != null)
				{
					return _instance;
				}

				// AddComponent runs Awake at once, and Awake assigns _instance and calls Init. The
				// new object has no serialized prefabs, so every pool stays null and the pooled
				// Play methods do nothing.
				EffectsCollection effectsCollection = new GameObject(nameof(EffectsCollection)).AddComponent<EffectsCollection>();

				// The ??= keeps the value Awake already stored, and Init then returns early
				// because _initialized is already true.
				return (_instance ??= effectsCollection).Init();
			}
		}


		/// <summary>
		/// The ?. short-circuits the whole chain when the pool is null, so a missing prefab makes
		/// the call a silent no-op. The vaporize variants pass white as their first colour and the
		/// caller's colour second.
		/// </summary>
		public void PlayBabySeedVaporizeEffect(Vector3 position, Color color) => _babySeedVaporizeEffectPool?.Get(true).GetComponent<PuzzleTileVaporizeEffect>().Play(position, Color.white, color);
		public void PlayBlobVaporizeEffect(Vector3 position) => _blobVaporizeEffectPool?.Get(true).GetComponent<IceVaporizeEffect>().Play(position);
		public void PlayCherryCollectedEffect(Vector3 position) => _cherryCollectEffectPool?.Get(true).GetComponent<CherryCollectEffect>().Play(position);
		public void PlayCherryVaporizeEffect(Vector3 position, Color color) => _cherryVaporizeEffectPool?.Get(true).GetComponent<PuzzleTileVaporizeEffect>().Play(position, Color.white, color);
		public void PlayDuplicateFailEffect(Vector3 position) => _duplicateFailEffectPool?.Get(true).GetComponent<DuplicateFailEffect>().Play(position);
		public void PlayGrassParticleEffect(Vector3 position, Color color) => _grassParticleEffectPool?.Get(true).GetComponent<GrassParticleEffect>().Play(position, color);
		public void PlayIceVaporizeEffect(Vector3 position) => _iceVaporizeEffectPool?.Get(true).GetComponent<IceVaporizeEffect>().Play(position);

		public void PlayPuzzleTileAppearEffect(Vector3 position, Color color)
		{
			// Blends 65% of the way to white, so pure red (1,0,0) becomes (1,0.65,0.65). Only the
			// clouds get this tint.
			color = Color.Lerp(color, Color.white, 0.65f);
			_puzzleTileAppearCloudsPool?.Get(true).GetComponent<PoofCloudParticleEffect>().Play(position, color);
			_puzzleTileAppearSpeedSparklesPool?.Get(true).GetComponent<SpeedSparkleParticleEffect>().Play(position, Color.white);
		}

		public void PlayPuzzleTileVaporizeEffect(Vector3 position, Color color) => _puzzleTileVaporizeEffectPool?.Get(true).GetComponent<PuzzleTileVaporizeEffect>().Play(position, Color.white, color);

		public void PlaySnapshotAppearParticlesEffect(Vector3 position, float scale)
		{
			GameObject effect = _snapshotAppearParticlesEffectPool?.Get(true);
			// An explicit check is needed because the scale assignment below runs after Play and
			// would otherwise touch a null object.
			if (effect == null)
			{
				return;
			}

			effect.GetComponent<SpeedSparkleParticleEffect>().Play(position, Color.white);
			// Only x and y follow the scale argument; z stays at 1.
			effect.transform.localScale = new Vector3(scale, scale, 1f);
		}

		public void PlayStarParticleEffect(Vector3 position, Color color) => _starParticleEffectPool?.Get(true).GetComponent<StarParticleEffect>().Play(position, color);


		public void PlayPuzzleFinishedEffect(Vector3 position)
		{
			_puzzleFinishedEffectInstance?.gameObject.SetActiveSafe(true);
			_grassParticleEffectInstance?.gameObject.SetActiveSafe(true);
			_puzzleFinishedEffectInstance?.Play(position);
			// The grass tint comes from the serialized _puzzleFinishedGrassParticleColor, not from
			// the caller.
			_grassParticleEffectInstance?.Play(position, _puzzleFinishedGrassParticleColor);
		}

		public void PlayPuzzleChosenEffect(Vector3 position)
		{
			// A fixed depth, which differs from the -8.0 used by the glitter and cloud effects.
			position.z = -8.1f;
			_puzzleChosenEffectInstance?.gameObject.SetActiveSafe(true);

			_puzzleChosenEffectInstance?.Play(position);
		}

		public void PlayGlitterParticleEffect(Vector3 position)
		{
			position.z = -8.0f;
			_glitterParticleEffectInstance?.gameObject.SetActiveSafe(true);

			_glitterParticleEffectInstance?.Play(position);
		}

		public void PlayGlitterParticleEffect(Vector3[] positions)
		{
			for (int i = 0; i < positions.Length; i++)
			{
				// Writes into the caller's array, so the caller sees the changed z values
				// afterwards.
				positions[i].z = -8.0f;
			}

			_glitterParticleEffectInstance?.gameObject.SetActiveSafe(true);

			_glitterParticleEffectInstance?.Play(positions, 7);
		}

		public void PlayCloudParticleEffect(Vector3 position, float depth = -8.0f)
		{
			// The depth parameter replaces whatever z the caller passed.
			position.z = depth;
			_cloudParticleEffectInstance?.gameObject.SetActiveSafe(true);

			_cloudParticleEffectInstance?.Play(position);
		}

		public void PlayCloudParticleEffect(Vector3[] positions, float depth = -8.0f)
		{
			for (int i = 0; i < positions.Length; i++)
			{
				positions[i].z = depth;
			}

			_cloudParticleEffectInstance?.gameObject.SetActiveSafe(true);

			_cloudParticleEffectInstance?.Play(positions, 10);
		}

		public void PlayWellDone(Action done)
		{
			// With no instance assigned, done is invoked at once, so code waiting on the callback
			// still continues.
			if (_wellDoneEffectInstance == null)
			{
				done?.Invoke();
				return;
			}

			_wellDoneEffectInstance.Play(done);
		}

		public void HideWellDoneEffect() => _wellDoneEffectInstance?.Hide();
		public void EmitLavaSparkleParticle(Vector3 position) => _lavaSparkleParticlesInstance?.Emit(position);
		public void EmitLavaSmokeParticle(Vector3 position) => _lavaSmokeParticlesInstance?.Emit(position);

		/// <summary>
		/// Builds the pools only once. The first five get 4 initial copies and the rest get 8.
		/// </summary>
		private EffectsCollection Init()
		{
			if (_initialized)
			{
				return this;
			}

			_babySeedVaporizeEffectPool = AddPool(_babySeedVaporizeEffect, 4);
			_blobVaporizeEffectPool = AddPool(_blobVaporizeEffect, 4);
			_cherryCollectEffectPool = AddPool(_cherryCollectEffect, 4);
			_cherryVaporizeEffectPool = AddPool(_cherryVaporizeEffect, 4);
			_duplicateFailEffectPool = AddPool(_duplicateFailEffect, 4);
			_grassParticleEffectPool = AddPool(_grassParticleEffect, 8);
			_iceVaporizeEffectPool = AddPool(_iceVaporizeEffect, 8);
			_puzzleTileAppearCloudsPool = AddPool(_puzzleTileAppearClouds, 8);
			_puzzleTileAppearSpeedSparklesPool = AddPool(_puzzleTileAppearSpeedSparkles, 8);
			_puzzleTileVaporizeEffectPool = AddPool(_puzzleTileVaporizeEffect, 8);
			_snapshotAppearParticlesEffectPool = AddPool(_snapshotAppearParticlesEffect, 8);
			_starParticleEffectPool = AddPool(_starParticleEffect, 8);

			_initialized = true;

			return this;
		}

		/// <summary>A pool of the prefab's copies; none where the prefab is not assigned.</summary>
		private GameObjectsPool AddPool(Component prefab, int initialCount)
		{
			// Each pool is named after its prefab and parented under this object's transform.
			return prefab == null ? null : PoolManager.Instance.Add(prefab.gameObject, prefab.name, initialCount, transform);
		}


		#region MonoBehaviour

		private void Awake()
		{
			// A second collection destroys itself, so the first one registered stays the
			// singleton.
			if (_instance != null && _instance != this)
			{
				Destroy(gameObject);
			}
			else
			{
				_instance = this;
				Init();
			}
		}

		private void OnApplicationQuit()
		{
			_quitting = true;
		}

		private void OnDestroy()
		{
			// During quit, _instance is left as is; the getter already returns null while
			// _quitting is set.
			if (_quitting)
			{
				return;
			}

			if (_instance == this)
			{
				_instance = null;
			}
		}

		private void Start()
		{
			// Subscribes to Restored through the ExecuteIfAwaken callback, and only when the
			// behaviour is a SnapshotManager.
			GameplayFrame.Instance.SnapshotManager.ExecuteIfAwaken(behaviour => { if (behaviour is SnapshotManager snapshotManager) snapshotManager.Restored += OnRestored; });
		}

		#endregion


		/// <summary>
		/// After a snapshot restore, calls StoreAll on each pool that exists and skips the null
		/// ones.
		/// </summary>
		private void OnRestored()
		{
			_babySeedVaporizeEffectPool?.StoreAll();
			_blobVaporizeEffectPool?.StoreAll();
			_cherryCollectEffectPool?.StoreAll();
			_cherryVaporizeEffectPool?.StoreAll();
			_duplicateFailEffectPool?.StoreAll();
			_grassParticleEffectPool?.StoreAll();
			_iceVaporizeEffectPool?.StoreAll();
			_puzzleTileAppearCloudsPool?.StoreAll();
			_puzzleTileAppearSpeedSparklesPool?.StoreAll();
			_puzzleTileVaporizeEffectPool?.StoreAll();
			_snapshotAppearParticlesEffectPool?.StoreAll();
			_starParticleEffectPool?.StoreAll();
		}
	}
}
