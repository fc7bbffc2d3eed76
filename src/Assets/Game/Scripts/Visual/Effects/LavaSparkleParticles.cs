/*
 * Keeps a fixed pool of sprite particles that rise from the points they are emitted at, take their
 * color from a gradient over their life, drift sideways with Perlin noise and can stretch along
 * their motion. Awake builds the pool from the preset and its clones, Emit claims the next free
 * slot, and LateUpdate moves every live particle. Live particles are always the slots below
 * _nextFreeIdx, so Emit, Clear and LateUpdate all work on that range only, and dead particles are
 * swapped out past its end.
 */
using Assets.Utilities.Types.Extensions;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class LavaSparkleParticles : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _particlePreset;
        [SerializeField] private int _particlesCount;
        [SerializeField] private float _minSize;
        [SerializeField] private float _maxSize;
        [SerializeField] private float _minLifeTime;
        [SerializeField] private float _maxLifeTime;
        [SerializeField] private float _minSpeed;
        [SerializeField] private float _maxSpeed;
        [SerializeField] private float _dampen;
        [SerializeField] private float _scaleBySpeed = 1;
        [SerializeField] private float _xDrift = 1;
        [SerializeField] private Gradient _colorOverLifeTime;
        
        /// <summary>
        /// Built once in Awake; entries before _nextFreeIdx are live and the rest are inactive and
        /// free to claim.
        /// </summary>
        private Particle[] _particles;
        private int _nextFreeIdx;

        public void Emit(Vector3 position)
        {
            // When every slot is live, the emit is dropped rather than reusing an older particle.
            if (_nextFreeIdx >= _particles.Length)
            {
                return;
            }

            // Particle is a class, so writes through p change the pooled entry itself.
            var p = _particles[_nextFreeIdx];
            p.Time = 0;
            p.LifeTime = Random.Range(_minLifeTime, _maxLifeTime);
            p.Size = Random.Range(_minSize, _maxSize);
            p.Speed = p.StartSpeed = Random.Range(_minSpeed, _maxSpeed);
            var r = p.Renderer;
            r.transform.position = position;
            // Zero scale hides the particle until its first LateUpdate sets its size.
            r.transform.localScale = new Vector3(0,0,1);
            r.transform.localRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward);
            r.gameObject.SetActiveSafe(true);

            _nextFreeIdx++;
        }

        public void Clear()
        {
            for (int i = 0; i < _nextFreeIdx; i++)
            {
                _particles[i].Renderer.gameObject.SetActive(false);
            }

            _nextFreeIdx = 0;
        }

        private void Awake()
        {
            if (_particlePreset == null)
            {
                Debug.LogWarning("particle not defined");
                gameObject.SetActiveSafe(false);
                return;
            }

            // At least one slot is needed, because the preset itself always fills slot 0.
            if(_particlesCount < 1)
            {
                _particlesCount = 1;
            }

            _particles = new Particle[_particlesCount];
            _particles[0] = new Particle(_particlePreset);
            for (int i = 1; i < _particles.Length; i++)
            {
                // Each remaining slot gets a clone of the preset parented under this object, and
                // the Particle constructor switches each one off.
                _particles[i] = new Particle(Object.Instantiate(_particlePreset.gameObject, transform).GetComponent<SpriteRenderer>());
            }
        }

        private void LateUpdate()
        {
            for (int i = 0; i < _nextFreeIdx; i++)
            {
                var p = _particles[i];
                p.Time += Time.deltaTime;
                if (p.Time < p.LifeTime)
                {
                    var prevPos = p.Renderer.transform.position;

                    var t = p.Time / p.LifeTime;

                    //color
                    var c = _colorOverLifeTime.Evaluate(t);
                    p.Renderer.color = c;

                    //position
                    var xNoise = (Mathf.PerlinNoise(p.Renderer.transform.position.x, p.Renderer.transform.position.y) - 0.5f) * 2f * Time.deltaTime;
                    if (_dampen > 0)
                    {
                        // Moves speed a fixed fraction toward zero each frame; for example,
                        // _dampen 2 at 0.016 s per frame removes 3.2% of the current speed.
                        p.Speed = Mathf.Lerp(p.Speed, 0f, Mathf.Clamp01(_dampen * Time.deltaTime));
                    }

                    p.Renderer.transform.position += new Vector3(xNoise * _xDrift, p.Speed * Time.deltaTime);

                    // Lerping toward zero keeps Speed between 0 and StartSpeed, so the ratio stays
                    // at or below 1 and stretching needs _scaleBySpeed above 1. For example, 3
                    // with the speed at half its start gives 1.5, which makes the sprite 1.5 times
                    // taller than it is wide.
                    var speedCoeff = (p.Speed / p.StartSpeed) * _scaleBySpeed;
                    if(speedCoeff > 1f)
                    {
                        p.Renderer.transform.localScale = new Vector3(p.Size, p.Size * speedCoeff, 1f);
                        //rotation
                        var offset = p.Renderer.transform.position - prevPos;
                        // The heading of this frame's step turns the stretched local y axis onto
                        // the line of movement; particles that are not stretched keep the random
                        // spin from Emit.
                        var angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
                        p.Renderer.transform.localRotation = Quaternion.AngleAxis(angle + 90, Vector3.forward);
                    }
                    else
                    {
                        p.Renderer.transform.localScale = new Vector3(p.Size, p.Size, 1f);
                    }
                }
                else
                {
                    _particles[i].Renderer.gameObject.SetActiveSafe(false);
                    // Swap-remove: the dead entry trades places with the last live one, so the
                    // live range stays contiguous.
                    var lastAlive = _nextFreeIdx - 1;
                    if (i < lastAlive)
                    {
                        var tmp = _particles[lastAlive];
                        _particles[lastAlive] = _particles[i];
                        _particles[i] = tmp;
                    }

                    _nextFreeIdx--;
                    // Steps back so the entry just swapped into slot i is updated this frame; for
                    // example, with 5 live and slot 1 dying, the old slot 4 moves to slot 1 and is
                    // processed next.
                    i--;
                }
            }
        }

        private class Particle
        {
            public readonly SpriteRenderer Renderer;
            public float Time;
            public float LifeTime;
            public float Size;
            public float StartSpeed;
            public float Speed;

            [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
            public Particle(SpriteRenderer renderer)
            {
                Renderer = renderer;
                renderer.gameObject.SetActiveSafe(false);
            }
        }
    }
}
