// Stand-in for Unity's YieldInstruction (UnityEngine engine stand-in): base of the things a coroutine can wait on.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
