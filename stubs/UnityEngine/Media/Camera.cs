// Stand-in for Unity's Camera (UnityEngine engine stand-in): an orthographic camera whose screen/world conversion is real math; it draws nothing.
namespace UnityEngine
{
    /// <summary>
    /// Always orthographic, and pixel sizes ignore any viewport rect, unlike Unity's Camera.
    /// </summary>
    public class Camera : Behaviour
    {
        private float _orthographicSize = 5f;
        private int _cullingMask = -1;
        private RenderTexture _targetTexture;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (!camera.enabled) continue;
                    if (camera.gameObject.CompareTag("MainCamera")) return camera;
                    // Falls back to the first enabled camera when none is tagged MainCamera, where
                    // Unity returns null.
                    first = first ?? camera;
                }
                return first;
            }
        }

        public float orthographicSize
        {
            get => _orthographicSize;
            set => _orthographicSize = value;
        }

        public int cullingMask
        {
            get => _cullingMask;
            set => _cullingMask = value;
        }

        public RenderTexture targetTexture
        {
            get => _targetTexture;
            set => _targetTexture = value;
        }

        public int pixelWidth => _targetTexture != null ? _targetTexture.width : Screen.width;

        public int pixelHeight => _targetTexture != null ? _targetTexture.height : Screen.height;

        public float aspect => (float)pixelWidth / pixelHeight;

        // Draws nothing: the stand-in has no renderer.
        public void Render()
        {
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 local = new Vector3(
                (position.x / pixelWidth - 0.5f) * 2f * _orthographicSize * aspect,
                (position.y / pixelHeight - 0.5f) * 2f * _orthographicSize,
                position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (2f * _orthographicSize * aspect) + 0.5f, local.y / (2f * _orthographicSize) + 0.5f, local.z);
        }
    }
}
