// Stand-in for Unity Addressables' IResourceLocator (UnityEngine engine stand-in).
namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
    }
}
