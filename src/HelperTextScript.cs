using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The help bar: key and mouse icons with what they do in the current context.
/// </summary>
public class HelperTextScript : MonoBehaviour
{
    /// <summary>
    /// Callers set this to true just before AddHelpText and back to false just after.
    /// </summary>
    public bool active;

    [Header("Icons")]
    public Sprite LeftMouseButton;
    public Sprite RightMouseButton;
    public Sprite MiddleMouseButton;
    public Sprite ArrowButtons;
    public Sprite EnterKey;
    public Sprite DeleteKey;
    public Sprite Duplicate;
    public Sprite Shift;
    public Sprite tabKey;
    public Sprite RotateKey;
    public Sprite Pkey;
    public Sprite Rkey;

    /// <summary>
    /// The entries (icon and text) are laid out under this.
    /// </summary>
    [Header("Bar")]
    public Transform HelpBar;
    public Color NormalColor = Color.white;
    public Color HighlightColor = new Color(1f, 0.8f, 0.2f, 1f);

    private class HelpEntry
    {
        public Sprite icon;
        public GameObject root;
        public Image image;
        public TextMeshProUGUI text;
    }

    private readonly List<HelpEntry> entries = new List<HelpEntry>();

    /// <summary>
    /// Replaces the bar with these icon and text pairs.
    /// </summary>
    public void AddHelpText(params KeyValuePair<Sprite, string>[] helpTexts)
    {
        RemoveEntries();
        if (helpTexts == null)
        {
            return;
        }

        Transform bar = HelpBar != null ? HelpBar : transform;
        foreach (KeyValuePair<Sprite, string> pair in helpTexts)
        {
            GameObject root = new GameObject("Help" + entries.Count, typeof(RectTransform));
            root.transform.SetParent(bar, false);
            ((RectTransform)root.transform).anchoredPosition = new Vector2(entries.Count * 160f, 0f);

            GameObject iconObj = new GameObject("Icon", typeof(RectTransform));
            iconObj.transform.SetParent(root.transform, false);
            Image image = iconObj.AddComponent<Image>();
            image.sprite = pair.Key;
            image.color = NormalColor;
            image.raycastTarget = false;

            GameObject textObj = new GameObject("Text", typeof(RectTransform));
            textObj.transform.SetParent(root.transform, false);
            TextMeshProUGUI text = textObj.AddComponent<TextMeshProUGUI>();
            text.text = pair.Value;
            text.color = NormalColor;
            text.raycastTarget = false;

            entries.Add(new HelpEntry { icon = pair.Key, root = root, image = image, text = text });
        }
    }

    /// <summary>
    /// Empties the bar, unless a caller holds it (active) and this is not forced.
    /// </summary>
    public void ClearHelpTexts(bool force = false)
    {
        if (active && !force)
        {
            return;
        }
        RemoveEntries();
    }

    /// <summary>
    /// Highlights the entries with this icon; keepOthers leaves other highlights as they are.
    /// </summary>
    public void HighlightPrompt(Sprite icon, bool keepOthers)
    {
        foreach (HelpEntry entry in entries)
        {
            if (entry.icon == icon && icon != null)
            {
                SetColor(entry, HighlightColor);
            }
            else if (!keepOthers)
            {
                SetColor(entry, NormalColor);
            }
        }
    }

    public void UnHighlightAll()
    {
        foreach (HelpEntry entry in entries)
        {
            SetColor(entry, NormalColor);
        }
    }

    void SetColor(HelpEntry entry, Color color)
    {
        if (entry.image != null) entry.image.color = color;
        if (entry.text != null) entry.text.color = color;
    }

    void RemoveEntries()
    {
        foreach (HelpEntry entry in entries)
        {
            if (entry.root != null)
            {
                // Detached at once so the new entries are the only children from now on.
                entry.root.transform.SetParent(null, false);
                Destroy(entry.root);
            }
        }
        entries.Clear();
    }
}
