// Stand-in for TextMeshPro's font asset (TMPro.TMP_FontAsset): no glyphs, no atlas; text sizes are estimates.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
