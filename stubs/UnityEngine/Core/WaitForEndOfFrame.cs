// Stand-in for Unity's WaitForEndOfFrame (UnityEngine engine stand-in): a coroutine resumes after LateUpdate.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
