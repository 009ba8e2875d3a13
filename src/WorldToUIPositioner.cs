/*
 * Converts a world position to a point in a UI parent's local space by projecting through the
 * world camera to screen pixels and back through the UI camera. The clamped variant first keeps a
 * given element fully on screen.
 */
using UnityEngine;

public static class WorldToUIPositioner
{
    /// <summary>
    /// Scratch buffer for GetWorldCorners, shared by all calls and overwritten on each one.
    /// </summary>
    public static readonly Vector3[] Corners = new Vector3[4];

    public static Vector2 WorldToLocalPoint(RectTransform parent, Vector3 worldPos, Camera worldCam, Camera uiCam)
    {
        // world → screen
        Vector2 screen = RectTransformUtility.WorldToScreenPoint(worldCam, worldPos);

        // screen → local coords in UI space
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screen, uiCam, out Vector2 local);

        return local;
    }

    public static Vector2 WorldToClampedLocalPoint(RectTransform parent, RectTransform element, Vector3 worldPos, Camera worldCam, Camera uiCam, float padding)
    {
        Vector2 screen = RectTransformUtility.WorldToScreenPoint(worldCam, worldPos);

        // Get element size in world space
        element.GetWorldCorners(Corners);

        // Corners are projected through uiCam, so width and height are in screen pixels.
        Vector2 bmin = RectTransformUtility.WorldToScreenPoint(uiCam, Corners[0]); // bottom-left
        Vector2 tmax = RectTransformUtility.WorldToScreenPoint(uiCam, Corners[2]); // top-right
        float width = Mathf.Abs(tmax.x - bmin.x);
        float height = Mathf.Abs(tmax.y - bmin.y);

        // Clamp in pixel space
        screen.x = Mathf.Clamp(screen.x, width * 0.5f + padding, Screen.width - width * 0.5f - padding);
        screen.y = Mathf.Clamp(screen.y, height * 0.5f + padding, Screen.height - height * 0.5f - padding);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screen, uiCam, out Vector2 local);

        return local;
    }
}
