/*
 * Shows the grabbed child object while the parent IClusterable has a Cluster and the normal child
 * otherwise. The view refreshes on the clusterable's Changed event and after a snapshot restore.
 * Both handlers are subscribed in OnEnable only when a clusterable is found and are removed in
 * OnDisable under the same check.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class ClusterableModel : MonoBehaviour
    {
        [SerializeField]
        GameObject _grabbed = null;
        [SerializeField]
        GameObject _normal = null;

        GameLogic.IClusterable _clusterable;

        void OnDisable()
        {
            if(_clusterable != null)
            {
                GameLogic.GameplayFrame.Instance.SnapshotManager.Restored -= SnapshotManagerOnRestored;
                _clusterable.Changed -= ClusterableOnChanged;
            }
        }
        
        void OnEnable()
        {
            _clusterable = GetComponentInParent<GameLogic.IClusterable>();
            if(_clusterable != null)
            {
                _clusterable.Changed += ClusterableOnChanged;
                GameLogic.GameplayFrame.Instance.SnapshotManager.Restored += SnapshotManagerOnRestored;
            }
        }

        /// <summary>
        /// The restore event carries no clusterable, so the one cached in OnEnable is used.
        /// </summary>
        void SnapshotManagerOnRestored()
        {
            UpdateState(_clusterable);
        }

        void ClusterableOnChanged(GameLogic.IClusterable clusterable)
        {
            UpdateState(clusterable);
        }

        void UpdateState(GameLogic.IClusterable clusterable)
        {
            bool hasCluster = clusterable.Cluster != null;

            // The object is changed only when its hierarchy state differs from the desired one.
            if(_grabbed != null && _grabbed.activeInHierarchy != hasCluster)
            {
                _grabbed.SetActive(hasCluster);
            }

            if(_normal != null && _normal.activeInHierarchy == hasCluster)
            {
                _normal.SetActive(!hasCluster);
            }
        }
    }
}
