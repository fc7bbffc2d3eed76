/*
 * Holds four inspector-assigned transforms marking a sticky block's up, down, left and right
 * contact points and exposes them read-only.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class StickyBlockContactHandles : MonoBehaviour
    {
        [SerializeField]
        private Transform _up;
        [SerializeField]
        private Transform _down;
        [SerializeField]
        private Transform _left;
        [SerializeField]
        private Transform _right;

        public Transform Up => _up;
        public Transform Down => _down;
        public Transform Left => _left;
        public Transform Right => _right;
    }
}
