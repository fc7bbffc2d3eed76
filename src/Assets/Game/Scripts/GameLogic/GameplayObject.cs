/*
 * Base component for scene objects that report their state as snapshots. Awake caches the sibling
 * BeatBasedAction, Start marks the object ready, and each subclass fills a snapshot through
 * CreateSnapshot.
 */
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    public abstract class GameplayObject : MonoBehaviour, IEntityState
    {
        #region Fields
        /// <summary>
        /// Serialized so the id survives scene saving, but hidden from the Inspector; only
        /// subclasses change it, through SetId.
        /// </summary>
        [SerializeField, HideInInspector]
        private long _id;

        private BeatBasedAction _beatBasedAction;
        private bool _ready;

        #endregion

        #region Properties
        public BeatBasedAction BeatBasedAction => _beatBasedAction;

        public bool Ready => _ready;
        public long Id => _id;
        #endregion
        
        #region Methods
        protected virtual void Awake()
        {
            _beatBasedAction = GetComponent<BeatBasedAction>();
        }

        protected virtual void Start()
        {
            // Ready stays false between Awake and Start.
            _ready = true;
        }

        protected virtual void SetId(long id)
        {
            _id = id;
        }
        #endregion

        #region Abstract Methods

        public abstract void CreateSnapshot(ref IEntityStateSnapshot snapshot);        

        #endregion
    }
}
