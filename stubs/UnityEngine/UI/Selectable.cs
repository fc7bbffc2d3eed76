// Stand-in for Unity's Selectable (UnityEngine engine stand-in): interactable state, pointer/selection state and
// automatic navigation; the visual transition (tint, sprite swap) draws nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler, IMoveHandler
    {
        #region Fields

        private static readonly List<Selectable> _selectables = new List<Selectable>();

        [SerializeField] private bool _interactable = true;

        private bool _isPointerInside;
        private bool _isPointerDown;
        private bool _hasSelection;

        #endregion


        #region Properties

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }

                if (_isPointerDown)
                {
                    return SelectionState.Pressed;
                }

                if (_hasSelection)
                {
                    return SelectionState.Selected;
                }

                return _isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Only this serialized flag counts here, whereas Unity also requires every enclosing
        /// CanvasGroup to allow interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return _interactable;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // Unity also skips selecting when the navigation mode is None, but this stub has no
            // navigation setting.
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }

            _isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            _isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            _isPointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            _isPointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            _hasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            _hasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>Automatic navigation: the nearest interactable Selectable in the move direction (Unity's scoring).</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            var direction = (Vector3)eventData.moveVector;
            if (direction == Vector3.zero)
            {
                return;
            }

            Selectable best = null;
            var bestScore = float.NegativeInfinity;
            // Candidates are scored centre to centre from transform positions, using the raw
            // moveVector and no navigation mode or explicit links. Unity instead measures from the
            // rect edge facing the move and honours its Navigation settings.
            foreach (var other in _selectables)
            {
                if (other == this || other == null || !other.IsInteractable() || !other.IsActive())
                {
                    continue;
                }

                var offset = other.transform.position - transform.position;
                var dot = Vector3.Dot(direction, offset);
                if (dot <= 0f)
                {
                    continue;
                }

                var score = dot / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = other;
                }
            }

            if (best != null && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(best.gameObject, eventData);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _selectables.Add(this);
            _hasSelection = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
            _isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            _selectables.Remove(this);
            _isPointerInside = false;
            _isPointerDown = false;
            _hasSelection = false;
            DoStateTransition(currentSelectionState, true);
            base.OnDisable();
        }

        /// <summary>The visual change of a state; the stand-in draws nothing.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (IsActive())
            {
                DoStateTransition(currentSelectionState, false);
            }
        }

        #endregion


        #region Nested

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled,
        }

        #endregion
    }
}
