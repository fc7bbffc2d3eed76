/*
 * Base for components that take part in a beat. On creation it finds the GameplayObject on the
 * same GameObject. While enabled it stays registered in one of the two groups of the frame's
 * BeatBasedActionManager: the party group for puzzle tiles or the world group for everything else.
 * The abstract methods are the phase callbacks that those groups invoke, in order, during each
 * beat.
 */
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Gameplay beat-based action for puzzle tiles.
    /// </summary>
    public abstract class BeatBasedAction : MonoBehaviour, IBeatBasedAction
    {
        protected GameplayObject AssociatedGameplayObject;
        protected ICellOccupant CellOccupant;

        private BeatBasedActionManager _beatBasedActionManager;
        private bool _isPuzzleTile;

        /// <summary>
        /// Set by OnApplicationQuit; once true, Awake, OnEnable and OnDisable return at once, so
        /// objects disabled during shutdown never reach the manager.
        /// </summary>
        private bool _quitting;

        public abstract void RegisterForCollisionDetection();
        public abstract void PrepareAction();
        public abstract void BeginAction();
        public abstract void UpdateAction(float linear, float easeInOut);
        public abstract void EndAction();
        public abstract void CompleteAction();

        public GameplayObject GameplayObject => AssociatedGameplayObject;
        public bool IsPuzzleTile => _isPuzzleTile;

        protected virtual void Awake()
        {
            if (_quitting)
            {
                return;
            }

            AssociatedGameplayObject = GetComponent<GameplayObject>();

            if (AssociatedGameplayObject == null)
            {
                Debug.LogError("Missing GameplayObject!");
                gameObject.SetActive(false);
                return;
            }

            // The GameplayObject itself must implement ICellOccupant; without it the component
            // deactivates its GameObject instead of running with a null occupant.
            CellOccupant = AssociatedGameplayObject as ICellOccupant;

            if (CellOccupant == null)
            {
                Debug.LogError("Missing ICellOccupant component!");
                gameObject.SetActive(false);
                return;
            }

            // Fixes the group for the rest of this component's life: puzzle tiles go to the party
            // group, everything else to the world group.
            _isPuzzleTile = AssociatedGameplayObject is PuzzleTile;
            _beatBasedActionManager = GameplayFrame.Instance.BeatBasedActionManager;
        }

        protected virtual void OnEnable()
        {
            if (_quitting)
            {
                return;
            }

            if (_isPuzzleTile)
            {
                // The manager refuses additions while a beat is running and the result is not
                // checked here, so an enable during a beat leaves the action unregistered.
                _beatBasedActionManager.AddToPartyGroup(this);
                return;
            }

            _beatBasedActionManager.AddToWorldGroup(this);
        }

        protected virtual void OnDisable()
        {
            if (_quitting)
            {
                return;
            }

            if (_isPuzzleTile)
            {
                _beatBasedActionManager.RemoveFromPartyGroup(this);
                return;
            }

            _beatBasedActionManager.RemoveFromWorldGroup(this);
        }

        protected virtual void OnApplicationQuit()
        {
            _quitting = true;
        }
    }
}
