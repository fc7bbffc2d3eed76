// Stand-in for Unity's Addressables (UnityEngine engine stand-in): serves the assets the host registered by key;
// every operation completes on a following frame; an unknown key fails with an error logged.
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        #region Fields

        private static readonly Dictionary<object, Object> _assets = new Dictionary<object, Object>();

        #endregion


        #region API

        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            var operation = new AddressableOperation<IResourceLocator>();
            PendingOperations.Add(() =>
            {
                // Completes with an empty locator and loads no content catalog, unlike
                // Addressables, which loads its catalogs here.
                operation.Complete(AsyncOperationStatus.Succeeded, new Locator());
                return true;
            });
            return new AsyncOperationHandle<IResourceLocator>(operation);
        }

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null)
        {
            var operation = new AddressableOperation<GameObject>();
            PendingOperations.Add(() =>
            {
                if (operation.Released)
                {
                    return true;
                }

                // Only keys the host registered are found, whereas Addressables looks keys up in
                // its loaded catalogs.
                if (_assets.TryGetValue(key, out var asset) && asset is GameObject prefab && prefab != null)
                {
                    operation.Complete(AsyncOperationStatus.Succeeded, Object.Instantiate(prefab, parent));
                }
                else
                {
                    Debug.LogError($"InvalidKeyException: No Location found for Key={key} of type GameObject");
                    operation.Complete(AsyncOperationStatus.Failed, null);
                }

                return true;
            });
            return new AsyncOperationHandle<GameObject>(operation);
        }

        /// <summary>Releases the handle; the instance of an InstantiateAsync handle is destroyed.</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            if (!handle.IsValid())
            {
                Debug.LogError("Attempting to use an invalid operation handle");
                return;
            }

            handle.Operation.Released = true;
            if (handle.Operation.Result is GameObject instance && instance != null)
            {
                Object.Destroy(instance);
            }
        }

        #endregion


        #region Stand-in

        internal static void Register(object key, Object asset)
        {
            _assets[key] = asset;
        }

        internal static void Clear()
        {
            _assets.Clear();
        }

        #endregion


        #region Nested

        private sealed class Locator : IResourceLocator
        {
        }

        #endregion
    }
}
