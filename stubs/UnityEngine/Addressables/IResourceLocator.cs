// Stand-in for Unity Addressables' IResourceLocator (UnityEngine engine stand-in).
using System.Collections.Generic;

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }

        IEnumerable<object> Keys { get; }
    }
}
