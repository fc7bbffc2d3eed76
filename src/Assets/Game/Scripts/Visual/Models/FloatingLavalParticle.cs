/*
 * Animates the SpriteRenderers found by GetComponentsInChildren as looping particles. Awake
 * records each renderer's up axis, local position and scale in a Particle, rolls a birth delay and
 * a life time, and hides the renderer. LateUpdate counts each delay down, then shows the sprite
 * and moves, stretches and tints it from its normalised life. When that life ends, the Particle is
 * re-rolled and the sprite is hidden again.
 */
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class FloatingLavalParticle : MonoBehaviour
    {
        [SerializeField] private float _minBirthDelay;
        [SerializeField] private float _maxBirthDelay;
        [SerializeField] private float _minLifeTime;
        [SerializeField] private float _maxLifeTime;
        /// <summary>
        /// Travel at the end of a life, scaled by the sprite's own y scale.
        /// </summary>
        [SerializeField] private float _distance;
        /// <summary>
        /// Only its colour is read, as the tint at birth and at death.
        /// </summary>
        [SerializeField] private SpriteRenderer _startAndEndColorReference;
        [SerializeField] private Color _color;

        /// <summary>
        /// StartPosition and Scale are captured once and each frame's pose is built from them, so
        /// motion does not accumulate.
        /// </summary>
        private class Particle
        {
            public SpriteRenderer SpriteRenderer;
            public Vector3 StartPosition;
            public Vector3 Position;
            public Vector3 Direction;
            public Vector3 Scale;
            public float BirthDelay;
            public float LifeTime;
            public float Time;
            public bool IsActive;
        }

        private Particle[] _particles;

        private void Awake()
        {
            SpriteRenderer[] renderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
            _particles = new Particle[renderers.Length];

            for (int index = 0; index < renderers.Length; index++)
            {
                SpriteRenderer spriteRenderer = renderers[index];

                _particles[index] = new Particle
                {
                    BirthDelay = UnityEngine.Random.Range(_minBirthDelay, _maxBirthDelay),
                    Direction = spriteRenderer.transform.up,
                    LifeTime = UnityEngine.Random.Range(_minLifeTime, _maxLifeTime),
                    Scale = spriteRenderer.transform.localScale,
                    SpriteRenderer = spriteRenderer,
                    StartPosition = spriteRenderer.transform.localPosition
                };

                // Every sprite starts hidden and is shown by LateUpdate once its delay has run
                // out.
                spriteRenderer.gameObject.SetActiveSafe(false);
            }
        }

        private void LateUpdate()
        {
            for (int index = 0; index < _particles.Length; index++)
            {
                Particle particle = _particles[index];

                if (particle.BirthDelay <= 0f)
                {
                    if (!particle.IsActive)
                    {
                        particle.SpriteRenderer.gameObject.SetActiveSafe(true);
                        particle.IsActive = true;
                    }

                    particle.Time += Time.deltaTime;
                    float time = particle.Time / particle.LifeTime;

                    // A life time of 0 also lands here on the first frame, and time is forced to
                    // 1, so the division result is not used.
                    if (particle.Time >= particle.LifeTime)
                    {
                        particle.BirthDelay = UnityEngine.Random.Range(_minBirthDelay, _maxBirthDelay);
                        particle.IsActive = false;
                        particle.LifeTime = UnityEngine.Random.Range(_minLifeTime, _maxLifeTime);
                        particle.SpriteRenderer.gameObject.SetActiveSafe(false);
                        particle.Time = 0f;
                        time = 1f;
                    }

                    // mainOffset = 1 - (t - 1)^2 eases out from 0 to 1, and stretch = 1 - (2t -
                    // 1)^2 is 0 at birth and death and 1 at half life. At t 0.5 they are 0.75 and
                    // 1.
                    float u = time - 1f;
                    float colorU = time * 2f - 1f;
                    float mainOffset = Mathf.Clamp01(1f - u * u);
                    float stretch = Mathf.Clamp01(1f - colorU * colorU);

                    particle.Position = particle.Direction * (mainOffset * _distance * particle.Scale.y);
                    // Higher offsets get a lower z, so an offset y of 2 gives z -0.2.
                    particle.Position.z = -particle.Position.y * 0.1f;
                    particle.SpriteRenderer.transform.localPosition = particle.StartPosition + particle.Position;
                    particle.SpriteRenderer.transform.localScale =
                        new Vector3(particle.Scale.x, particle.Scale.y + stretch, 1f);
                    // Colour runs reference, then _color, then reference again across one life.
                    particle.SpriteRenderer.color = Color.Lerp(_startAndEndColorReference.color, _color, stretch);
                }
                else
                {
                    particle.BirthDelay -= Time.deltaTime;
                }
            }
        }
    }
}
