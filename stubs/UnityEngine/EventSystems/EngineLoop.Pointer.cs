// Stand-in only, not Unity API: the host's side of the EventSystem (UnityEngine engine stand-in). The host finds an
// object by name and sends it the pointer and navigation events an input module would send.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        private static GameObject _hovered;
        private static GameObject _pressed;

        /// <summary>The first active GameObject with that name, or null.</summary>
        public static GameObject FindByName(string name)
        {
            foreach (var go in GameObject.AllGameObjects)
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }

            return null;
        }

        /// <summary>The pointer moves onto the target: exit to the objects left, enter to the objects entered (each up to the common parent).</summary>
        public static void PointerEnter(GameObject target)
        {
            var data = NewPointerEventData();
            var left = Chain(_hovered);
            var entered = Chain(target);
            foreach (var go in left)
            {
                if (!entered.Contains(go))
                {
                    EventSystem.Send<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                }
            }

            foreach (var go in entered)
            {
                if (!left.Contains(go))
                {
                    EventSystem.Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
                }
            }

            _hovered = target;
        }

        /// <summary>Left button down over the target (entering it first).</summary>
        public static void PointerDown(GameObject target)
        {
            if (_hovered != target)
            {
                PointerEnter(target);
            }

            var data = NewPointerEventData();
            var system = EventSystem.current;
            if (system != null && EventSystem.FindHandler<ISelectHandler>(target) != system.currentSelectedGameObject)
            {
                system.SetSelectedGameObject(null, data);
            }

            _pressed = EventSystem.FindHandler<IPointerDownHandler>(target);
            if (_pressed != null)
            {
                EventSystem.Send<IPointerDownHandler>(_pressed, h => h.OnPointerDown(data));
            }
            else
            {
                _pressed = EventSystem.FindHandler<IPointerClickHandler>(target);
            }
        }

        /// <summary>Left button up over the target: PointerUp to the pressed object, then a click if it is the target's click handler.</summary>
        public static void PointerUp(GameObject target)
        {
            var data = NewPointerEventData();
            var pressed = _pressed;
            _pressed = null;
            EventSystem.Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (pressed != null && pressed == EventSystem.FindHandler<IPointerClickHandler>(target))
            {
                EventSystem.Send<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            }
        }

        /// <summary>A navigation move (arrow keys, stick) to the selected object, as the input module sends it.</summary>
        public static void Navigate(MoveDirection direction)
        {
            var system = EventSystem.current;
            if (system == null || !system.sendNavigationEvents)
            {
                return;
            }

            if (system.currentSelectedGameObject == null)
            {
                system.SetSelectedGameObject(system.firstSelectedGameObject);
                return;
            }

            var data = new AxisEventData
            {
                moveVector = direction switch
                {
                    MoveDirection.Left => Vector2.left,
                    MoveDirection.Right => Vector2.right,
                    MoveDirection.Up => Vector2.up,
                    MoveDirection.Down => Vector2.down,
                    _ => Vector2.zero,
                },
            };
            EventSystem.Send<IMoveHandler>(system.currentSelectedGameObject, h => h.OnMove(data));
        }

        /// <summary>Submit (confirm) to the selected object: a Button invokes its onClick.</summary>
        public static void Submit()
        {
            var system = EventSystem.current;
            if (system != null && system.sendNavigationEvents)
            {
                var data = new BaseEventData();
                EventSystem.Send<ISubmitHandler>(system.currentSelectedGameObject, h => h.OnSubmit(data));
            }
        }

        private static PointerEventData NewPointerEventData()
        {
            return new PointerEventData
            {
                button = PointerEventData.InputButton.Left,
            };
        }

        private static List<GameObject> Chain(GameObject target)
        {
            var chain = new List<GameObject>();
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }

            return chain;
        }
    }
}
