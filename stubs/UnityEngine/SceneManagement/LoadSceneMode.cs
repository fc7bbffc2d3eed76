// Stand-in for Unity's LoadSceneMode (UnityEngine engine stand-in).
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }
}
