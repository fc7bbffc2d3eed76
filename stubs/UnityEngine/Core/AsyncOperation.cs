// Stand-in for Unity's AsyncOperation (UnityEngine engine stand-in): done when its owner calls Complete(); coroutines wait on it.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        internal void Complete() => isDone = true;
    }
}
