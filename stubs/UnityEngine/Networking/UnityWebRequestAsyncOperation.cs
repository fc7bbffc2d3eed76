// Stand-in for Unity's UnityWebRequestAsyncOperation (UnityEngine engine stand-in): done when the request has finished.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation()
        {
        }
    }
}
