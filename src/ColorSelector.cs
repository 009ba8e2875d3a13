using TMPro;
using UnityEngine;

/// <summary>
/// The shared colour picker. It is open while its GameObject is active; owners read selectedCol
/// while it is open.
/// </summary>
public class ColorSelector : MonoBehaviour
{
    [Header("Colour")]
    public Color selectedCol = Color.white;

    [Header("Targets")]
    public TMP_InputField currentInputField;
    public GameObject currentTarget;

    /// <summary>
    /// Opens the picker at a position (screen pixels, which is world space on the overlay canvas,
    /// or the local position when local is set) starting from the given colour.
    /// </summary>
    public void OpenColorPicker(Vector3 position, Color color, bool local = false)
    {
        if (local) transform.localPosition = position;
        else transform.position = position;
        gameObject.SetActive(true);
        SetColor(color, false);
    }

    public void CloseColorPicker()
    {
        gameObject.SetActive(false);
    }

    public void SetColor(Color color, bool notify)
    {
        selectedCol = color;
    }

    // ── Picker panel (issue #5) ───────────────────────────────────────────

    public void ApplyDrainageColors()
    {
        throw new System.NotImplementedException("#5");
    }
}
