// Stand-in for Unity Addressables' AsyncOperationStatus (UnityEngine engine stand-in).
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed,
    }
}
