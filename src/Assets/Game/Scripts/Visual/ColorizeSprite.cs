using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Script for changing color of SpriteRenderer based on its position and have to be placed on its game object.
    /// </summary>
    [DisallowMultipleComponent, RequireComponent(typeof(SpriteRenderer))]
    public class ColorizeSprite : MonoBehaviour
    {
        /// <summary>Colors gradient</summary>
        [SerializeField] private Gradient _gradient = new Gradient();
        /// <summary>Count of colors in gradient</summary>
        [SerializeField] private int _colorsNumber = 1;

        private void Awake()
        {
            if (_colorsNumber < 1)
            {
                _colorsNumber = 1;
            }

            var floatColorNumber = Mathf.Abs(transform.position.x + transform.position.y - 1000) % _colorsNumber / _colorsNumber;
            GetComponent<SpriteRenderer>().color = _gradient.Evaluate(floatColorNumber);
        }
    }
}
