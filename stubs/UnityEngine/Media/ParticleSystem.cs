// Stand-in for Unity's ParticleSystem (UnityEngine engine stand-in): emitted particles are kept and age, nothing is simulated or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        private const int MaxParticles = 1000;
        private const float StartLifetime = 5f;

        private readonly List<Particle> _particles = new List<Particle>();
        private float _shapeRadius = 1f;

        /// <summary>
        /// Always true here, while in Unity it is false once the system is stopped or paused.
        /// </summary>
        public bool isPlaying => true;

        public int particleCount => _particles.Count;

        public ShapeModule shape => new ShapeModule(this);

        public void Emit(int count)
        {
            for (int i = 0; i < count && _particles.Count < MaxParticles; i++)
            {
                _particles.Add(new Particle
                {
                    remainingLifetime = StartLifetime,
                    startColor = Color.white
                });
            }
        }

        public int GetParticles(Particle[] particles)
        {
            int count = System.Math.Min(particles.Length, _particles.Count);
            _particles.CopyTo(0, particles, 0, count);
            return count;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle p = _particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) _particles.RemoveAt(i);
                else _particles[i] = p;
            }
        }
    }
}
