// Stand-in only, not Unity API: the host's side of Addressables (UnityEngine engine stand-in).
using UnityEngine.AddressableAssets;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        /// <summary>Addressables serves the asset under this key; InstantiateAsync clones a registered prefab.</summary>
        public static void RegisterAddressable(object key, Object asset)
        {
            Addressables.Register(key, asset);
        }
    }
}
