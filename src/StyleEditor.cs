/*
 * Shows, positions and hides a style-editing panel for either a road or a shape. Start hides every
 * panel and caches the RoadStyleEditor from RoadPreset, so InitiateRoadStyles depends on Start
 * having run first. InitiateRoadStyles measures the road's on-screen size through the main camera
 * and places the panel beside it, clamping to the screen when it cannot fit. ExitStyleEditor
 * resets both toggles and deactivates every panel.
 */
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;

public class StyleEditor : MonoBehaviour
{
    [Header("Target Object")]
    public GameObject target;

    [Header("Header")]
    public GameObject StyleEditorUI;

    [Header("StylePresets")]
    public GameObject RoadPreset;
    public GameObject ShapePreset;

    [Header("Shape Content")]
    public GameObject Style_Content;
    public GameObject PointProperties_Content;

    [Header("Screen Position Buffers")]
    public float screenBufferLeft = 40;
    public float screenBufferRight = 40f;
    public float screenBufferTop = 80;
    public float screenBufferBottom = 20;
    [Header("ShapeToggles")]
    public Toggle LinetypeToggle;
    public Toggle LineThicknessToggle;
    RoadStyleEditor roadStyleEditor;
    public void Start()
    {
        // Hiding first means every panel starts inactive; GetComponent still finds components on
        // inactive objects.
        ExitStyleEditor();
        roadStyleEditor = RoadPreset.GetComponent<RoadStyleEditor>();

    }

    public void InitiateRoadStyles(GameObject road)
    {
        this.target = road.gameObject;
        StyleEditorUI.SetActive(true);
        RoadPreset.SetActive(true);

        // Init runs only after the preset is active and the target is stored.
        roadStyleEditor.Init();

        RectTransform targetRect = road.GetComponent<RectTransform>();

        // Get object size and center in screen space
        Vector3 center = road.transform.position;
        center.z = 0;
        Vector3 roadScreenCenter = Camera.main.WorldToScreenPoint(center);
        Vector2 size = targetRect.rect.size;
        Vector3 worldCorner = road.transform.position + new Vector3(size.x * 0.5f, size.y * 0.5f, 0);
        Vector3 cornerScreenPos = Camera.main.WorldToScreenPoint(worldCorner);
        // Screen size is twice the distance from the projected center to the projected corner,
        // e.g. a corner 60 px right of center gives a width of 120.
        float roadWidth = Mathf.Abs(cornerScreenPos.x - roadScreenCenter.x) * 2;
        float roadHeight = Mathf.Abs(cornerScreenPos.y - roadScreenCenter.y) * 2;

        // Get UI size (width and height) and center
        RectTransform editorTransform = StyleEditorUI.GetComponent<RectTransform>();

        float uiWidth = editorTransform.rect.width;
        float uiHeight = editorTransform.rect.height;
        float horizontalBuffer = 50;
        float verticalBuffer = 50;
        float screenEdgeBuffer = 200;
        // Default UI position = center
        Vector3 position = roadScreenCenter;
        // Wider-than-tall roads get the panel below, else above, else clamped; taller ones keep
        // the road's center height, clamped 200 px plus half the panel from the edges.
        if (roadWidth > roadHeight)
        {
            // Example: center y 400, panel height 200, buffer 50 gives room 400 - 100 - 50 = 250,
            // so the panel center lands at y 250.
            float roomBelow = roadScreenCenter.y - (uiHeight / 2) - verticalBuffer;
            float roomAbove = Screen.height - roadScreenCenter.y - (uiHeight / 2) - verticalBuffer;

            if (roomBelow > 0)
            {
                position.y = roadScreenCenter.y - (uiHeight / 2) - verticalBuffer;
            }
            else if (roomAbove > 0)
            {
                position.y = roadScreenCenter.y + (uiHeight / 2) + verticalBuffer;
            }
            else
            {
                position.y = Mathf.Clamp(roadScreenCenter.y, uiHeight / 2 + screenEdgeBuffer, Screen.height - uiHeight / 2 - screenEdgeBuffer);
            }
        }
        else
        {
            position.y = Mathf.Clamp(roadScreenCenter.y, uiHeight / 2 + screenEdgeBuffer, Screen.height - uiHeight / 2 - screenEdgeBuffer);
        }

        float roomLeft = roadScreenCenter.x - (roadWidth / 2) - (uiWidth / 2) - horizontalBuffer;
        float roomRight = Screen.width - roadScreenCenter.x - (roadWidth / 2) - (uiWidth / 2) - horizontalBuffer;

        // The right side wins only when it has more room than the left and that room is positive.
        if (roomRight > roomLeft && roomRight > 0)
        {
            position.x = roadScreenCenter.x + (roadWidth / 2) + (uiWidth / 2) + horizontalBuffer;
        }
        else if (roomLeft > 0)
        {
            position.x = roadScreenCenter.x - (roadWidth / 2) - (uiWidth / 2) - horizontalBuffer;
        }
        else
        {
            // Here position.x is still the road center, clamped to keep the panel 200 px plus half
            // its width from each edge.
            position.x = Mathf.Clamp(position.x, uiWidth / 2 + screenEdgeBuffer, Screen.width - uiWidth / 2 - screenEdgeBuffer); ;
        }

        StyleEditorUI.transform.position = position;


    }



    public void InitiateShapeStyles()
    {
        StyleEditorUI.SetActive(true);
        ShapePreset.SetActive(true);
        Style_Content.SetActive(true);
    }

    public void ExitStyleEditor()
    {
        // The WithoutNotify calls clear the toggles without firing their onValueChanged listeners.
        LinetypeToggle.SetIsOnWithoutNotify(false);
        LineThicknessToggle.SetIsOnWithoutNotify(false);
        RoadPreset.SetActive(false);
        StyleEditorUI.SetActive(false);
        ShapePreset.SetActive(false);
        Style_Content.SetActive(false);
        PointProperties_Content.SetActive(false);
    }
}
