using UnityEngine;

/// <summary>
/// The sprites of the chamber styles, for the library, the chamber panel and the preset editor.
/// </summary>
public class ChamberStyleManager : MonoBehaviour
{
    [Header("UI Sprites")]
    public Sprite UI_Outfall;

    public Sprite GetSpriteForStyle(DrainPlan.DrainStyle style, bool isChamberSprite = true)
    {
        throw new System.NotImplementedException("#5");
    }
}
