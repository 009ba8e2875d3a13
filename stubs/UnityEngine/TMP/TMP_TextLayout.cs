// Stand-in for TextMeshPro's text layout (no glyph metrics here): plain size estimates.
// A character is 0.5 x fontSize wide (plus characterSpacing in em/100), a line is 1.2 x fontSize high
// (plus lineSpacing in em/100). Word wrapping is greedy at spaces; a word wider than the line breaks.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    internal static class TMP_TextLayout
    {
        public const float CharWidthEm = 0.5f;
        public const float LineHeightEm = 1.2f;

        static readonly Regex s_Tag = new Regex("<[^<>]*>", RegexOptions.Compiled);

        public static string StripTags(string s)
        {
            if (string.IsNullOrEmpty(s)) return string.Empty;
            if (s.IndexOf('<') < 0) return s;
            // Every <...> span is removed, even one that names no known tag; TextMeshPro leaves an
            // unrecognised tag in the text as visible characters.
            return s_Tag.Replace(s, string.Empty);
        }

        public static float CharWidth(float fontSize, float characterSpacing)
        {
            return Mathf.Max(0f, fontSize * CharWidthEm + characterSpacing * 0.01f * fontSize);
        }

        public static float LineHeight(float fontSize, float lineSpacing)
        {
            return Mathf.Max(0f, fontSize * LineHeightEm + lineSpacing * 0.01f * fontSize);
        }

        /// <summary>Lines after hard breaks and (if availableWidth is finite) wrapping.</summary>
        public static List<string> Lines(string s, float fontSize, float characterSpacing, float availableWidth)
        {
            var lines = new List<string>();
            if (string.IsNullOrEmpty(s)) return lines;
            float cw = CharWidth(fontSize, characterSpacing);
            int maxChars = (float.IsInfinity(availableWidth) || cw <= 0f)
                ? int.MaxValue
                : Math.Max(1, (int)Math.Floor(availableWidth / cw + 0.0001f));

            foreach (string hard in s.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if (hard.Length <= maxChars) { lines.Add(hard); continue; }
                // Greedy wrap at spaces.
                var line = new StringBuilder();
                foreach (string word in hard.Split(' '))
                {
                    string w = word;
                    int need = line.Length == 0 ? w.Length : line.Length + 1 + w.Length;
                    if (need <= maxChars)
                    {
                        if (line.Length > 0) line.Append(' ');
                        line.Append(w);
                        continue;
                    }
                    if (line.Length > 0) { lines.Add(line.ToString()); line.Clear(); }
                    while (w.Length > maxChars)
                    {
                        lines.Add(w.Substring(0, maxChars));
                        w = w.Substring(maxChars);
                    }
                    line.Append(w);
                }
                lines.Add(line.ToString());
            }
            return lines;
        }

        /// <summary>Width (longest line) and height (line count) of the text.</summary>
        public static Vector2 Measure(string s, float fontSize, float characterSpacing, float lineSpacing, float availableWidth)
        {
            List<string> lines = Lines(s, fontSize, characterSpacing, availableWidth);
            if (lines.Count == 0) return Vector2.zero;
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharWidth(fontSize, characterSpacing), lines.Count * LineHeight(fontSize, lineSpacing));
        }

        public static float LongestWordWidth(string s, float fontSize, float characterSpacing)
        {
            int longest = 0;
            if (!string.IsNullOrEmpty(s))
                foreach (string w in s.Split(new[] { ' ', '\n', '\r' }))
                    longest = Math.Max(longest, w.Length);
            return longest * CharWidth(fontSize, characterSpacing);
        }
    }
}
