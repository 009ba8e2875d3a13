/*
 * Adds an inspector context-menu command that logs the text of every TMP_Text under this object,
 * inactive ones included, as one message between header and footer lines, skipping blank texts.
 */
using System.Text;
using TMPro;
using UnityEngine;

public class TMPTextLogger : MonoBehaviour
{
    [ContextMenu("Log All TMP Text")]
    void LogAllTMPText()
    {
        TMP_Text[] texts = GetComponentsInChildren<TMP_Text>(true);

        if (texts.Length == 0)
        {
            Debug.LogWarning($"No TMP text elements found under {gameObject.name}.", this);
            return;
        }

        StringBuilder sb = new StringBuilder();

        sb.AppendLine($"===== TMP TEXT UNDER: {gameObject.name} =====");
        sb.AppendLine();

        foreach (TMP_Text t in texts)
        {
            if (!string.IsNullOrWhiteSpace(t.text))
            {
                // Each text is trimmed and followed by a blank line.
                sb.AppendLine(t.text.Trim());
                sb.AppendLine();
            }
        }

        sb.AppendLine("===== END =====");

        Debug.Log(sb.ToString(), this);
    }
}
