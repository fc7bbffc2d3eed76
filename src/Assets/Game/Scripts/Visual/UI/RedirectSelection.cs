/*
 * Holds a GameObject assigned in the Inspector and exposes it read-only through Target; the
 * component has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// Script redirect to other gui element
    /// </summary>
    public class RedirectSelection : MonoBehaviour
    {
        [SerializeField]
        private GameObject _target;

        public GameObject Target
        {
            get
            {
                return _target;
            }
        }
    }
}
