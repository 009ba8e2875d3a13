// Stand-in for TextMeshPro's UI text component (TMPro.TextMeshProUGUI). Nothing is drawn; see TMP_Text.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
