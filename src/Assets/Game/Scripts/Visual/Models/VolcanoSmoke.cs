/*
 * Animates every SpriteRenderer under this object as billowing smoke. It updates even indices on
 * one frame and odd indices on the next to halve the per-frame work. Each sprite spins and pulses
 * its alpha with a phase taken from its local position.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class VolcanoSmoke : MonoBehaviour
    {
        [SerializeField]
        private float _rotationSpeed = 1.0f;
        [SerializeField]
        private float _alphaBlendSpeed = 1.0f;
        [SerializeField]
        [Range(0.0f, 0.5f)]
        private float _alphaBlendDepth = 0.05f;

        private SpriteRenderer[] _renderer;
        private int _iStart;
        
        private void Awake()
        {
            _renderer = GetComponentsInChildren<SpriteRenderer>();
        }

        private void LateUpdate()
        {
            for (int i = _iStart; i < _renderer.Length; i += 2)
            {
                var smokeRenderer = _renderer[i];
                var pos = smokeRenderer.transform.localPosition.x;
                var seed = (pos + smokeRenderer.transform.localPosition.y) * 45;

                // Sprites on opposite sides of local x = 0 spin in opposite directions.
                smokeRenderer.transform.localRotation = Quaternion.AngleAxis(-Mathf.Sign(pos) * (seed + Time.time * _rotationSpeed), Vector3.forward);
                var color = smokeRenderer.color;
                // Alpha swings between 1 - 2 * depth and 1, so the default depth of 0.05 keeps it
                // in 0.9..1.0.
                color.a = Mathf.Sin(seed + Time.time * _alphaBlendSpeed) * _alphaBlendDepth + 1.0f - _alphaBlendDepth;
                smokeRenderer.color = color;
            }

            _iStart = 1 - _iStart;
        }
    }
}
