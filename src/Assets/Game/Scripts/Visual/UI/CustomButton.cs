/*
 * Fires the click event when the left mouse button is pressed inside this object's 2D collider and
 * released inside it again.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// A button drawn with world sprites: a mouse press and release inside its Collider2D clicks it.
    /// </summary>
    public class CustomButton : MonoBehaviour
    {
        [SerializeField] private UnityEvent _onClick = new UnityEvent();

        private Collider2D _collider;
        private bool _mouseDown;
        private bool _pressed;

        public UnityEvent OnClick => _onClick;

        protected virtual void Awake()
        {
            _collider = GetComponent<Collider2D>();
        }

        private void Update()
        {
            var mouseDown = Input.GetMouseButton(0);
            if (mouseDown && !_mouseDown)
            {
                // A press is remembered only when it starts inside, so pressing outside and
                // releasing inside does not click.
                _pressed = IsPointerInside();
            }
            else if (!mouseDown && _mouseDown && _pressed)
            {
                _pressed = false;
                if (IsPointerInside())
                {
                    _onClick.Invoke();
                }
            }

            _mouseDown = mouseDown;
        }

        private bool IsPointerInside()
        {
            var mainCamera = Camera.main;
            // Fails when there is no main camera or the collider is missing or disabled. The
            // mouse's screen point is mapped to the world through the main camera.
            return mainCamera != null && _collider != null && _collider.enabled &&
                   _collider.OverlapPoint(mainCamera.ScreenToWorldPoint(Input.mousePosition));
        }
    }
}
