/*
 * Lava tile that switches between active and inactive visual states. While active, it emits
 * sparkle and smoke particles on two independent random countdowns, at random points within ±range
 * of an emit origin. Turning from active to inactive releases a burst of seven smoke particles.
 */
using Assets.Game.Scripts.Visual.Effects;
using Rand = UnityEngine.Random;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class DecoLavaTile : MonoBehaviour
    {
        [SerializeField]
        DecoLavaTileTemplate _template = null;
        [SerializeField, HideInInspector]
        GameObject _activeState = null;
        [SerializeField, HideInInspector]
        GameObject _inactiveState = null;
        [SerializeField, HideInInspector]
        Vector2 _particleEmitRange = Vector2.zero;
        [SerializeField, HideInInspector]
        Vector3 _particleEmitOrigin = Vector3.zero;
        [SerializeField, HideInInspector]
        float _minParticleEmitDelay = 0;
        [SerializeField, HideInInspector]
        float _maxParticleEmitDelay = 0;

        /// <summary>
        /// The -1 values are replaced with random delays in OnEnable.
        /// </summary>
        float _remainingSmokeDelay = -1;
        float _remainingSparkleDelay = -1;
        bool _active = true;

        public void SetActiveState(bool value)
        {
            _activeState.SetActiveSafe(value);
            _inactiveState.SetActiveSafe(!value);

            // The burst fires only on a true-to-false change. Because _active starts true, a first
            // call with false also bursts, while repeated false calls do not.
            if(_active && !value)
            {
                const int count = 7;
                for(int i = 0; i < count; i++)
                {
                    Vector3 p = _particleEmitOrigin + new Vector3(Rand.Range(-_particleEmitRange.x, _particleEmitRange.x), Rand.Range(-_particleEmitRange.y, _particleEmitRange.y));
                    EffectsCollection.Instance.EmitLavaSmokeParticle(p);
                }
            }

            _active = value;
        }

        void OnEnable()
        {
            // Random starting delays stagger tiles; smoke can wait up to 1.5 × the maximum,
            // sparkle up to the maximum.
            _remainingSmokeDelay = Rand.Range(0, _maxParticleEmitDelay * 1.5f);
            _remainingSparkleDelay = Rand.Range(0, _maxParticleEmitDelay);
        }

        void LateUpdate()
        {
            if(!_active)
            {
                return;
            }

            _remainingSparkleDelay -= Time.deltaTime;
            // At most one sparkle per frame. The countdown restarts from a fresh delay, dropping
            // any overshoot.
            if(_remainingSparkleDelay <= 0)
            {
                Vector3 position = _particleEmitOrigin + new Vector3(Rand.Range(-_particleEmitRange.x, _particleEmitRange.x), Rand.Range(-_particleEmitRange.y, _particleEmitRange.y));
                EffectsCollection.Instance.EmitLavaSparkleParticle(position);
                _remainingSparkleDelay = Rand.Range(_minParticleEmitDelay, _maxParticleEmitDelay);
            }

            _remainingSmokeDelay -= Time.deltaTime;
            if(_remainingSmokeDelay <= 0)
            {
                Vector3 position = _particleEmitOrigin + new Vector3(Rand.Range(-_particleEmitRange.x, _particleEmitRange.x), Rand.Range(-_particleEmitRange.y, _particleEmitRange.y));
                EffectsCollection.Instance.EmitLavaSmokeParticle(position);
                // Smoke delays are 1.5 × the sparkle range. For example, min 0.2 and max 0.6 give
                // sparkles every 0.2–0.6 s and smoke every 0.3–0.9 s.
                _remainingSmokeDelay = Rand.Range(_minParticleEmitDelay, _maxParticleEmitDelay) * 1.5f;
            }
        }
    }
}
