// Stand-in for Unity's EventSystem (UnityEngine engine stand-in): the current selection and the sending of UI events.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Runs no input modules, so pointer, navigation and submit events reach handlers only through
    /// the host's EngineLoop calls; Unity's EventSystem ticks its input module each frame.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        #region Fields

        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        [SerializeField] private GameObject _firstSelected;
        [SerializeField] private bool _sendNavigationEvents = true;

        private GameObject _currentSelected;
        private bool _selectionGuard;

        #endregion


        #region Properties

        /// <summary>
        /// Has no setter here, whereas Unity lets code set current, which moves that system to the
        /// front of the list.
        /// </summary>
        public static EventSystem current
        {
            get
            {
                _systems.RemoveAll(s => s == null);
                return _systems.Count > 0 ? _systems[0] : null;
            }
        }

        public GameObject firstSelectedGameObject
        {
            get => _firstSelected;
            set => _firstSelected = value;
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public bool sendNavigationEvents
        {
            get => _sendNavigationEvents;
            set => _sendNavigationEvents = value;
        }

        #endregion


        #region Methods

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData());
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }

            if (selected == _currentSelected)
            {
                return;
            }

            _selectionGuard = true;
            Send<IDeselectHandler>(_currentSelected, h => h.OnDeselect(pointer));
            _currentSelected = selected;
            Send<ISelectHandler>(_currentSelected, h => h.OnSelect(pointer));
            _selectionGuard = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }

        /// <summary>Sends an event to the active and enabled handlers on the target itself (as ExecuteEvents.Execute).</summary>
        internal static bool Send<T>(GameObject target, Action<T> call) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }

            var sent = false;
            foreach (var handler in target.GetComponents<T>())
            {
                if (handler is Behaviour behaviour && !behaviour.enabled)
                {
                    continue;
                }

                call(handler);
                sent = true;
            }

            return sent;
        }

        /// <summary>The first object from the target up to its root that handles T (as ExecuteEvents.GetEventHandler).</summary>
        internal static GameObject FindHandler<T>(GameObject target) where T : IEventSystemHandler
        {
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (var handler in t.gameObject.GetComponents<T>())
                {
                    if (!(handler is Behaviour behaviour) || (behaviour.enabled && t.gameObject.activeInHierarchy))
                    {
                        return t.gameObject;
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
