using UnityEngine;

namespace Assets.Game.Scripts.Visual
{
    /// <summary>
    /// Smooth constant rotation for reference transform.
    /// </summary>
    public class ConstantRotate : MonoBehaviour
    {
        [SerializeField] private float _speed;

        private void LateUpdate()
        {
            transform.localRotation = Quaternion.AngleAxis(Time.time * _speed % 360, Vector3.forward);
        }
    }
}
