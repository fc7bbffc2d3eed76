/*
 * Spawns the given particle objects one at a time at _spawnPosition, in a fixed round-robin order
 * and at least _spawnDelay seconds apart.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    public class SleepIndicatorParticleManager : MonoBehaviour
    {
        #region Serialized fields

        [SerializeField]
        private GameObject[] _particles;
        [SerializeField]
        private float _spawnDelay;
        [SerializeField]
        private Transform _spawnPosition;

        #endregion

        #region Private fields

        private float _t;
        private int _nextParticleIdx;

        #endregion

        #region Monobehaviour callbacks

        private void OnEnable()
        {
            // Starting the timer at the delay makes the first spawn happen on the first LateUpdate
            // after enabling.
            _t = _spawnDelay;
            _nextParticleIdx = 0;
        }

        private void LateUpdate()
        {
            if (_spawnPosition == null)
            {
                return;
            }
            _t += Time.deltaTime;
            if (_t < _spawnDelay)
            {
                return;
            }
            // The next slot is reused only once it has deactivated itself. While it is still
            // active, the timer keeps running and the spawn is retried each frame, so a long-lived
            // particle delays the rotation instead of being skipped.
            if (!_particles[_nextParticleIdx].activeInHierarchy)
            {
                // Position is set before activation so that a particle which records its origin in
                // OnEnable, as SleepIndicatorParticle does, starts from here.
                _particles[_nextParticleIdx].transform.position = _spawnPosition.position;
                _particles[_nextParticleIdx].SetActive(true);

                _nextParticleIdx++;
                if (_nextParticleIdx >= _particles.Length)
                {
                    _nextParticleIdx = 0;
                }

                // The timer resets only after a successful spawn.
                _t = 0;
            }
        }

        #endregion
    }
}
