/*
 * Emits rising, spinning smoke sprites from a fixed array of renderers created in Awake. The array
 * is split by _nextFreeIdx: entries before it are live and updated in LateUpdate, entries from it
 * onward are free. Emit takes the first free entry, or does nothing when all are in use.
 * LateUpdate colours each live particle from a gradient over its lifetime, moves it up with
 * optionally damped speed and spins it; an expired particle is hidden and swapped to the end of
 * the live range. Clear hides all live particles at once.
 */
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects {
    [DisallowMultipleComponent]
    public class LavaSmokeParticles : MonoBehaviour {
        [SerializeField] private SpriteRenderer _particlePreset;
        [SerializeField] private Sprite[] _particleSprites;
        [SerializeField] private int _particlesCount;
        [SerializeField] private float _minSize;
        [SerializeField] private float _maxSize;
        [SerializeField] private float _minLifeTime;
        [SerializeField] private float _maxLifeTime;
        [SerializeField] private float _minSpeed;
        [SerializeField] private float _maxSpeed;
        [SerializeField] private float _minRotationSpeed;
        [SerializeField] private float _maxRotationSpeed;
        [SerializeField] private float _dampen;
        [SerializeField] private Gradient _colorOverLifeTime;

        private Particle[] _particles;
        /// <summary>
        /// Number of live particles, which is also the index Emit hands out next.
        /// </summary>
        private int _nextFreeIdx;

        public void Emit(Vector3 position) {
            if(_nextFreeIdx >= _particles.Length) return;
            // Shifts depth by height so particles at different heights get distinct z: a y of 10
            // lowers z by 0.001.
            position.z -= position.y * 0.0001f;
        
            var particle = _particles[_nextFreeIdx];
            particle.Time = 0f;
            particle.LifeTime = Random.Range(_minLifeTime, _maxLifeTime);
            particle.Size = Random.Range(_minSize, _maxSize);
            particle.Speed = Random.Range(_minSpeed, _maxSpeed);
            // The spin direction flips every half second of game time: Time.time 3.2 gives +1 and
            // 3.7 gives -1.
            particle.RotationAngleSpeed = Random.Range(_minRotationSpeed, _maxRotationSpeed) * Mathf.Sign(0.5f - Time.time % 1f);
            particle.RotationAngle = Random.Range(0f, 360f);
            var spriteRenderer = particle.Renderer;
            spriteRenderer.sprite = _particleSprites[Random.Range(0, _particleSprites.Length)];
            spriteRenderer.transform.position = position;
            // Starts at zero scale; the first LateUpdate applies the full size.
            spriteRenderer.transform.localScale = new Vector3(0f, 0f, 1f);
            spriteRenderer.transform.localRotation = Quaternion.AngleAxis(particle.RotationAngle, Vector3.forward);
            spriteRenderer.gameObject.SetActiveSafe(true);
            _nextFreeIdx++;
        }

        /// <summary>
        /// Hides only the live range and resets the count; particle values are left to be
        /// overwritten by the next Emit.
        /// </summary>
        public void Clear() {
            for(int i = 0; i < _nextFreeIdx; i++) {
                _particles[i].Renderer.gameObject.SetActive(false);
            }
            _nextFreeIdx = 0;
        }
        
        private void Awake() {
            // Without a preset the component deactivates itself and _particles stays unassigned.
            if(_particlePreset == null) {
                Debug.LogWarning("particles not defined");
                gameObject.SetActiveSafe(false);
                return;
            }

            // At least one particle is kept, since slot 0 always holds the preset.
            if(_particlesCount < 1) {
                _particlesCount = 1;
            }
            _particles = new Particle[_particlesCount];
            // The preset itself is slot 0 and the clones become children of this transform; the
            // Particle constructor hides each one.
            _particles[0] = new Particle(_particlePreset);
            for(var i = 1; i < _particles.Length; i++) {
                _particles[i] = new Particle(Instantiate(_particlePreset.gameObject, transform).GetComponent<SpriteRenderer>());
            }
        }

        private void LateUpdate() {
            for(var i = 0; i < _nextFreeIdx; i++) {
                var particle = _particles[i];
                particle.Time += Time.deltaTime;

                if(particle.Time < particle.LifeTime) {
                    var t = particle.Time / particle.LifeTime;
                    var targetColor = _colorOverLifeTime.Evaluate(t);
                    particle.Renderer.color = targetColor;
                    // Eases speed toward zero by a clamped fraction of _dampen per second: _dampen
                    // 2 at 0.016 s per frame removes 3.2% of the speed each frame.
                    if(_dampen > 0f) {
                        particle.Speed = Mathf.Lerp(particle.Speed, 0f, Mathf.Clamp01(_dampen * Time.deltaTime));
                    }

                    // Movement is in world space and straight up, or down for a negative speed.
                    particle.Renderer.transform.position += new Vector3(0f, particle.Speed * Time.deltaTime);
                    particle.Renderer.transform.localScale = new Vector3(particle.Size, particle.Size, 1f);
                    particle.RotationAngle += particle.RotationAngleSpeed * Time.deltaTime;
                    particle.Renderer.transform.localRotation = Quaternion.AngleAxis(particle.RotationAngle, Vector3.forward);
                }
                else {
                    _particles[i].Renderer.gameObject.SetActiveSafe(false);
                    // The expired entry is swapped with the last live one and the live count
                    // shrinks; i-- revisits this index so the swapped-in particle, not yet updated
                    // this frame, is processed. The order of live particles is not kept.
                    var lastIdx = _nextFreeIdx - 1;
                    if(i < lastIdx) {
                        var tmp = _particles[lastIdx];
                        _particles[lastIdx] = _particles[i];
                        _particles[i] = tmp;
                    }

                    _nextFreeIdx--;
                    i--;
                }
            }
        }

        /// <summary>
        /// Per-particle state held by reference, so changes through LateUpdate's local variable
        /// update the array entry.
        /// </summary>
        private class Particle {
            public readonly SpriteRenderer Renderer;
            public float Time;
            public float LifeTime;
            public float Size;
            public float Speed;
            public float RotationAngleSpeed;
            public float RotationAngle;

            public Particle(SpriteRenderer renderer) {
                Renderer = renderer;
                renderer.gameObject.SetActiveSafe(false);
            }
        }
    }
}
