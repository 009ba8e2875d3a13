// Stand-in for Unity's UnityEngine.ColorUtility (engine not available here): HTML colour strings.
// Accepts "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" and Unity's list of colour names; writes upper-case hex without '#'.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class ColorUtility
    {
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", "FF0000" }, { "cyan", "00FFFF" }, { "blue", "0000FF" }, { "darkblue", "0000A0" },
            { "lightblue", "ADD8E6" }, { "purple", "800080" }, { "yellow", "FFFF00" }, { "lime", "00FF00" },
            { "fuchsia", "FF00FF" }, { "white", "FFFFFF" }, { "silver", "C0C0C0" }, { "grey", "808080" },
            { "gray", "808080" }, { "black", "000000" }, { "orange", "FFA500" }, { "brown", "A52A2A" },
            { "maroon", "800000" }, { "green", "008000" }, { "olive", "808000" }, { "navy", "000080" },
            { "teal", "008080" }, { "aqua", "00FFFF" }, { "magenta", "FF00FF" },
        };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string hex;
            if (htmlString[0] == '#') hex = htmlString.Substring(1);
            else if (!Names.TryGetValue(htmlString, out hex)) return false;

            for (int i = 0; i < hex.Length; i++)
                if (!Uri.IsHexDigit(hex[i])) return false;

            byte r, g, b, a = 255;
            switch (hex.Length)
            {
                case 3:
                case 4:
                    r = Nibble(hex[0]); g = Nibble(hex[1]); b = Nibble(hex[2]);
                    if (hex.Length == 4) a = Nibble(hex[3]);
                    break;
                case 6:
                case 8:
                    r = Byte(hex, 0); g = Byte(hex, 2); b = Byte(hex, 4);
                    if (hex.Length == 8) a = Byte(hex, 6);
                    break;
                default:
                    return false;
            }
            color = new Color32(r, g, b, a);
            return true;
        }

        private static byte Nibble(char c)
        {
            int v = int.Parse(c.ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return (byte)(v * 17);
        }

        private static byte Byte(string s, int start)
        {
            return byte.Parse(s.Substring(start, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
        }
    }
}
