// Stand-in for TextMesh Pro's TextMeshProUGUI (UnityEngine engine stand-in): a UI text; draws nothing.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
