// Stand-in for Unity's WaitForSeconds (UnityEngine engine stand-in): a coroutine waits this long in scaled time.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }
}
