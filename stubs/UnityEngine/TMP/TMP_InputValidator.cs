// Stand-in for TextMeshPro's custom input validator base (TMPro.TMP_InputValidator).
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        /// <summary>Validates the character added at pos; may change text and pos. Returns 0 to reject.</summary>
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
