/*
 * Starts Addressables initialization and keeps its progress in a static State that other code can
 * poll. Init sets the state to Initializing and subscribes to completion. The handler then either
 * sets Failed and releases the handle, or stores the handle and sets Initialized.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace Assets.Game.Scripts.Utilities
{
    public static class AddressablesInitHandle
    {
        #region Fields

        /// <summary>
        /// Set only after a successful completion; it keeps its default value while initializing
        /// and after a failure.
        /// </summary>
        private static AsyncOperationHandle<IResourceLocator> _handle;
        private static States _state;

        #endregion


        #region Properties

        public static States State => _state;

        #endregion


        #region API Methods

        public static void Init()
        {
            _state = States.Initializing;
            var handle = Addressables.InitializeAsync();
            handle.Completed += HandleOnCompleted;
        }

        #endregion


        #region Event Handlers

        private static void HandleOnCompleted(AsyncOperationHandle<IResourceLocator> handle)
        {
            if (handle.Status == AsyncOperationStatus.Failed)
            {
                Debug.LogWarning("Res. init. failed!");
                Addressables.Release(handle);
                _state = States.Failed;
                return;
            }
           
            // A None status leaves the state at Initializing, so State never reports completion in
            // that case.
            if (handle.Status == AsyncOperationStatus.None)
            {
               return;
            }
            _handle = handle;
            _state = States.Initialized;
        }

        #endregion


        #region Nested

        public enum States
        {
            Undefined,
            Initializing,
            Initialized,
            Failed,
        }

        #endregion
    }
}
