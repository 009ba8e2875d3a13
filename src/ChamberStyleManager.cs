using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sprites of the chamber styles, for the library, the chamber panel and the preset editor.
/// </summary>
public class ChamberStyleManager : MonoBehaviour
{
    /// <summary>
    /// One style's sprites: the symbol drawn on the plan, and the icon shown in the UI (library
    /// tiles, search results). A style without its own UI icon shows its chamber sprite.
    /// </summary>
    [System.Serializable]
    public class StyleSprite
    {
        public DrainPlan.DrainStyle style;
        public Sprite chamberSprite;
        public Sprite uiSprite;
    }

    [Header("Style Sprites")]
    public List<StyleSprite> styleSprites = new List<StyleSprite>();

    [Header("UI Sprites")]
    public Sprite UI_Outfall;

    public Sprite GetSpriteForStyle(DrainPlan.DrainStyle style, bool isChamberSprite = true)
    {
        // The first entry for a style wins; a style with no entry has no sprite, which callers
        // treat as "keep the current one".
        foreach (var entry in styleSprites)
        {
            if (entry == null || entry.style != style) continue;

            if (isChamberSprite || entry.uiSprite == null)
                return entry.chamberSprite;

            return entry.uiSprite;
        }

        return null;
    }
}
