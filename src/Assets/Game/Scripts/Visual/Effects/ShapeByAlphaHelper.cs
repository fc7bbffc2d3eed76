/*
 * Emits particles from this object's ParticleSystem in step with the parent's ParticleSystem. Each
 * frame the parent is playing, it emits one particle per live parent particle, with the shape
 * radius set to half that particle's current alpha.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ShapeByAlphaHelper : MonoBehaviour
    {
        #region Private fields

        private ParticleSystem _source;
        private ParticleSystem _particleSystem;

        #endregion

        #region Monobehaviour callbacks

        private void Awake()
        {
            _source = transform.parent.GetComponent<ParticleSystem>();
            _particleSystem = GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            if (_source == null || _particleSystem == null)
            {
                return;
            } 
            
            // Sized to the parent's live particle count and rebuilt every frame.
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[_source.particleCount];
            if (_source.isPlaying)
            {
                _source.GetParticles(particles);
                for (int i = 0; i < particles.Length; i++)
                {
                    Color color = particles[i].GetCurrentColor(_source);
                    // The ShapeModule handle writes through to the system, so setting the radius
                    // right before each Emit gives that particle a radius taken from its own
                    // source particle; an alpha of 1 gives 0.5.
                    ParticleSystem.ShapeModule shape = _particleSystem.shape;
                    shape.radius = color.a / 2;
                    _particleSystem.Emit(1);
                }
            }
        }

        #endregion
    }
}
