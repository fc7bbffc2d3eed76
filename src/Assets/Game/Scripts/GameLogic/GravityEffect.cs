/*
 * Marks a cell as pushing its occupant in a serialized direction, and registers with a
 * GravityManager while enabled.
 */
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    public class GravityEffect : GameplayObject, ICellProperty
    {
        public MonoBehaviour Behaviour => this;

        public Cell Cell { get; set; }

        public Vector2 Direction => _direction;

        [SerializeField]
        private Vector2 _direction;

        /// <summary>
        /// Records nothing, since the direction is fixed serialized data.
        /// </summary>
        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        { }

        public void OnAddedToACell()
        { }

        private GravityManager _gravityManager;

        private void OnDisable()
        {
            if (_gravityManager != null)
                _gravityManager.Remove(this);
        }

        private void OnEnable()
        {
            // Looks up the manager on every enable and keeps the reference, so OnDisable removes
            // the effect from that same instance. If no manager is found, the effect is never
            // registered.
            _gravityManager = FindObjectOfType<GravityManager>();
            if (_gravityManager != null)
                _gravityManager.Add(this);
        }
    }
}
