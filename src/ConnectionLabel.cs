using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the chamber panel's connections list: a connection point's name and colour, and a
/// delete button.
/// </summary>
public class ConnectionLabel : MonoBehaviour
{
    public Button deleteButton;
    public TextMeshProUGUI nameText;
    public string chamberCode;

    [Header("Visuals")]
    public Image colorIndicator;
    /// <summary>
    /// A marker in the row's small map of the chamber: it sits at the point's offset from the main
    /// point (in label units, 100 per 14.4 world units), so the rows can be told apart by place as
    /// well as by colour.
    /// </summary>
    public RectTransform positionIndicator;

    public void Initialize(Color color, string name, Vector2 offset, string code)
    {
        chamberCode = code;

        if (nameText != null) nameText.text = name;

        // The row takes the colour the point is highlighted with on the plan, opaque.
        color.a = 1f;
        if (colorIndicator != null) colorIndicator.color = color;

        if (positionIndicator != null) positionIndicator.anchoredPosition = offset;
    }
}
