using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// A sprite cursor following the mouse in the world.
    /// </summary>
    public class CustomMouseCursor : MonoBehaviour
    {
        private void LateUpdate()
        {
            var mainCamera = Camera.main;
            if (mainCamera == null)
            {
                return;
            }

            var position = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            position.z = transform.position.z;
            transform.position = position;
        }
    }
}
