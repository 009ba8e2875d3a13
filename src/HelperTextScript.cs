using System.Collections.Generic;
using UnityEngine;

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

    public void AddHelpText(params KeyValuePair<Sprite, string>[] helpTexts)
    {
        throw new System.NotImplementedException("#3");
    }

    public void ClearHelpTexts(bool force = false)
    {
        throw new System.NotImplementedException("#3");
    }

    public void HighlightPrompt(Sprite icon, bool keepOthers)
    {
        throw new System.NotImplementedException("#3");
    }

    public void UnHighlightAll()
    {
        throw new System.NotImplementedException("#3");
    }
}
