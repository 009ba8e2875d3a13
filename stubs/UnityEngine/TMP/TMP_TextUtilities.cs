// Stand-in for TextMeshPro's text hit-testing helpers (TMPro.TMP_TextUtilities), using the plain layout
// estimate of TMP_TextLayout (character cells of 0.5 x fontSize, lines of 1.2 x fontSize, laid out from
// the top of the rect inside the margins, shifted by the horizontal alignment).
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public static class TMP_TextUtilities
    {
        /// <summary>Index in the text of the caret place nearest to a screen position.</summary>
        public static int GetCursorIndexFromPosition(TMP_Text textComponent, Vector3 position, Camera camera)
        {
            if (textComponent == null) return 0;
            string visible = textComponent.VisibleText(textComponent.text);
            if (visible.Length == 0) return 0;

            RectTransform rt = textComponent.transform as RectTransform;
            if (rt == null) return 0;
            Vector2 local;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out local))
                return 0;

            Rect r = rt.rect;
            Vector4 m = textComponent.margin;
            float left = r.xMin + m.x;
            float top = r.yMax - m.y;
            float availW = r.width - m.x - m.z;

            float fontSize = textComponent.fontSize;
            float cw = TMP_TextLayout.CharWidth(fontSize, textComponent.characterSpacing);
            float lh = TMP_TextLayout.LineHeight(fontSize, textComponent.lineSpacing);
            List<string> lines = TMP_TextLayout.Lines(visible, fontSize, textComponent.characterSpacing,
                textComponent.enableWordWrapping && availW > 0f ? availW : float.PositiveInfinity);
            if (lines.Count == 0 || lh <= 0f) return 0;

            int line = Mathf.Clamp(Mathf.FloorToInt((top - local.y) / lh), 0, lines.Count - 1);

            // Start index of the chosen line in the visible text (a wrapped line break eats one space or newline).
            int start = 0;
            for (int i = 0; i < line; i++)
            {
                start += lines[i].Length;
                if (start < visible.Length && (visible[start] == ' ' || visible[start] == '\n')) start++;
            }

            string text = lines[line];
            float lineWidth = text.Length * cw;
            float offset = 0f;
            if (availW > 0f)
            {
                HorizontalAlignmentOptions h = textComponent.horizontalAlignment;
                if (h == HorizontalAlignmentOptions.Center) offset = (availW - lineWidth) * 0.5f;
                else if (h == HorizontalAlignmentOptions.Right) offset = availW - lineWidth;
            }
            int col = cw > 0f ? Mathf.RoundToInt((local.x - left - offset) / cw) : 0;
            col = Mathf.Clamp(col, 0, text.Length);
            return Mathf.Clamp(start + col, 0, visible.Length);
        }
    }
}
