// Stand-in for Unity's LogType (UnityEngine engine stand-in).
namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception,
    }
}
