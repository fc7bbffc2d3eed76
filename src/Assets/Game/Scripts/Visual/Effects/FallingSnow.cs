/*
 * Simulates snowflakes with a fixed pool of sprite renderers: one assigned in the inspector plus
 * clones of it. LateUpdate spawns flakes in turn after random delays. It fades each flake in and
 * out over its lifetime, moves it down by its size and sideways by Perlin-noise wind, and
 * deactivates it when its time runs out. On the first enable, prewarm can place half the pool
 * mid-fall.
 */
using System;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Game.Scripts.Visual.Effects
{
	[DisallowMultipleComponent]
	public class FallingSnow : MonoBehaviour
	{
		[SerializeField] private SpriteRenderer _snowParticle;
		[SerializeField] private int _particlesCount;
		[SerializeField] private float _minSpawnDelay;
		[SerializeField] private float _maxSpawnDelay;
		[SerializeField] private float _minSize;
		[SerializeField] private float _maxSize;
		[SerializeField] private float _minLifeTime;
		[SerializeField] private float _maxLifeTime;
		[SerializeField] private Gradient _colors;
		[SerializeField] private Vector2 _spawnArea;
		[SerializeField] private bool _preWarm;

		private Particle[] _particles;
		private int _nextParticleIdx;
		private float _nextParticleSpawnTime;


		private void Awake()
		{
			if (_snowParticle == null)
			{
				Debug.Log("no snow particle defined");
				gameObject.SetActiveSafe(false);
				return;
			}

			// Always at least one particle, even for a zero or negative count, because the
			// serialized renderer fills slot 0.
			_particles = new Particle[Mathf.Max(_particlesCount, 1)];
			_particles[0] = new Particle(_snowParticle);
			// Deactivated before cloning, so the clones also start inactive and count as free for
			// spawning.
			_snowParticle.gameObject.SetActiveSafe(false);
			for (int i = 1; i < _particles.Length; ++i)
			{
				_particles[i] = new(Instantiate(_snowParticle.gameObject, transform).GetComponent<SpriteRenderer>());
			}
		}

		private void OnEnable()
		{
			if (!_preWarm)
			{
				return;
			}

			// Prewarm fills half the pool; for example, 9 particles give 4.
			int preWarmedCount = _particles.Length / 2;
			for (int i = 0; i < preWarmedCount; ++i)
			{
				Particle particle = _particles[i];
				particle.LifeTime = Random.Range(_minLifeTime, _maxLifeTime);
				particle.Time = Random.Range(0f, particle.LifeTime);
				particle.Size = Random.Range(_minSize, _maxSize);
				Color color = _colors.Evaluate(Random.Range(0f, 1f));
				// Maps elapsed time onto -1..1, so intensity 1 - n^4 is 1 at mid-life and 0 at
				// both ends. At a quarter of the lifetime n is -0.5, giving an intensity of
				// 0.9375.
				float normTime = particle.Time / particle.LifeTime * 2 - 1;
				float Intensity = 1.0f - normTime * normTime * normTime * normTime;
				color.a = Intensity * particle.Size;
				particle.Renderer.transform.position = transform.position + new Vector3(Random.Range(-_spawnArea.x, _spawnArea.x) / 2f, Random.Range(-_spawnArea.y, _spawnArea.y) / 2f);
				// Scaling by particle.Time applies the wind and fall a flake would have built up
				// since it spawned.
				float wind = (Mathf.PerlinNoise(particle.Renderer.transform.position.x, particle.Renderer.transform.position.y) - 0.5f) * 2f * particle.Time;
				particle.Renderer.transform.position -= new Vector3(wind, particle.Time * particle.Size, 0f);
				particle.Renderer.color = color;
				// Lower flakes get lower sorting orders; for example, y of 1.234 gives 1234.
				particle.Renderer.sortingOrder = Mathf.RoundToInt(1000f * particle.Renderer.transform.position.y);
				particle.Renderer.gameObject.SetActiveSafe(true);
			}

			// Sorting by lifetime mixes prewarmed and unused particles together, and the spawn
			// index then restarts at 0.
			Array.Sort(_particles, (a, b) => a.LifeTime.CompareTo(b.LifeTime));

			_nextParticleIdx = 0;
			_nextParticleSpawnTime = Time.time + Random.Range(_minSpawnDelay, _maxSpawnDelay);
			// Cleared so prewarm runs only on the first enable.
			_preWarm = false;
		}

		private void LateUpdate()
		{
			// Spawns only when the particle at the current index is inactive. Otherwise it waits
			// rather than searching for another free slot.
			if (_nextParticleSpawnTime < Time.time && !_particles[_nextParticleIdx].Renderer.gameObject.activeInHierarchy)
			{
				Particle particle = _particles[_nextParticleIdx];
				// x lands within plus or minus half the spawn width, the same range prewarm uses.
				particle.Renderer.transform.position = transform.position + new Vector3((Random.value - 0.5f) * _spawnArea.x, Random.Range(-_spawnArea.y, _spawnArea.y) / 2f);
				particle.Time = 0;
				particle.LifeTime = Random.Range(_minLifeTime, _maxLifeTime);
				particle.Size = Random.Range(_minSize, _maxSize);
				particle.Renderer.color = _colors.Evaluate(Random.Range(0f, 1f));
				particle.Renderer.gameObject.SetActiveSafe(true);

				_nextParticleIdx++;
				if (_nextParticleIdx >= _particles.Length)
				{
					_nextParticleIdx = 0;
				}

				_nextParticleSpawnTime = Time.time + Random.Range(_minSpawnDelay, _maxSpawnDelay);
			}

			for (int i = 0; i < _particles.Length; ++i)
			{
				Particle particle = _particles[i];
				particle.Time += Time.deltaTime;
				// Particles that were never spawned have a lifetime of 0, so they fall into the
				// else branch and stay inactive.
				if (particle.Time < particle.LifeTime)
				{
					float normTime = particle.Time / particle.LifeTime * 2 - 1;
					float Intensity = 1.0f - normTime * normTime * normTime * normTime;
					Color color = particle.Renderer.color;
					// Size also scales opacity, so bigger flakes are more opaque.
					color.a = Intensity * particle.Size;
					particle.Renderer.color = color;
					particle.Renderer.sortingOrder = Mathf.RoundToInt(1000f * particle.Renderer.transform.position.y);
					// Perlin noise remapped to -1..1 gives a sideways drift per second. The fall
					// below moves Size units per second.
					float wind = (Mathf.PerlinNoise(particle.Renderer.transform.position.x, particle.Renderer.transform.position.y) - 0.5f) * 2f * Time.deltaTime;
					particle.Renderer.transform.position -= new Vector3(wind, Time.deltaTime * particle.Size, 0f);
				}
				else if (_particles[i].Renderer.gameObject.activeInHierarchy)
				{
					_particles[i].Renderer.gameObject.SetActiveSafe(false);
				}
			}
		}

		private void OnDrawGizmos() => Gizmos.DrawWireCube(transform.position, _spawnArea);

		/// <summary>
		/// Time is the seconds since spawn. Size serves as both fall speed and an alpha factor.
		/// </summary>
		private class Particle
		{
			public SpriteRenderer Renderer;
			public float Time;
			public float LifeTime;
			public float Size;

			public Particle(SpriteRenderer renderer) => Renderer = renderer;
		}
	}
}
