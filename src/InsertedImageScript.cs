/*
 * A Unity UI component for a picture placed on the canvas. It loads pixels from a file or Base64
 * string into a texture it owns, and lets the user hover, select, drag and delete it when the
 * shared UIServiceHub tools allow. It serializes its state to JSON for saving and undo. Drag
 * stores a JSON snapshot, and NoDrag compares against it through RecordImageEditAction to push an
 * edit action. Textures created here are destroyed when replaced or when the object is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using DataModels;

[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(RawImage))]
public class InsertedImageScript : MonoBehaviour
{
    /// <summary>
    /// code is the identifier written into save data; Start and LoadFromInfo generate one when it
    /// is empty.
    /// </summary>
    [Header("Identity")]
    public string code;
    public string imageName;

    [Header("Selection")]
    public bool selected = false;
    public bool dragging = false;
    public bool isHovering = false;
    /// <summary>
    /// Checked only by Drag, so a locked image can still be selected and deleted.
    /// </summary>
    public bool isLocked = false;

    [Header("References")]
    public RawImage rawImage;
    public TransformBoxHandler TransformBox;

    [Header("Sorting")]
    public int sortingOrder = 1;

    [Header("Undo")]
    public string prevImageData;

    private UIServiceHub app;
    private RectTransform rectTransform;
    /// <summary>
    /// Position at drag start; NoDrag compares against it to decide whether a Move action is
    /// recorded.
    /// </summary>
    private Vector3 previousPosition;
    /// <summary>
    /// Last cursor position seen while dragging; Update moves the image by the difference from it
    /// each frame.
    /// </summary>
    private Vector3 dragPoint;
    /// <summary>
    /// The texture this component created and must destroy, as opposed to one assigned elsewhere.
    /// </summary>
    private Texture2D ownedTexture;

    private void Start()
    {
        // The hub is looked up once; if none is found, CanInteract and CanHover return false and
        // the image ignores pointer input.
        app = FindFirstObjectByType<UIServiceHub>();
        rectTransform = GetComponent<RectTransform>();

        if (rawImage == null)
        {
            rawImage = GetComponent<RawImage>();
        }

        if (rawImage != null)
        {
            rawImage.raycastTarget = true;
        }

        if (string.IsNullOrEmpty(code))
        {
            code = GenerateRandomCode("IMG", 15);
        }

        previousPosition = transform.localPosition;

        if (TransformBox != null)
        {
            TransformBox.gameObject.SetActive(false);
        }

        if (app != null && app.penCanvas != null)
        {
            // Every subscribed image receives this click and deselects itself; OnDestroy removes
            // the handler through the same hub reference.
            app.penCanvas.OnPenCanvasLeftClickEvent += Deselect;
        }
    }

    private void OnDestroy()
    {
        if (app != null && app.penCanvas != null)
        {
            app.penCanvas.OnPenCanvasLeftClickEvent -= Deselect;
        }

        DestroyOwnedTexture();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Delete) && selected)
        {
            HandleDelete();
        }

        // The image moves by the cursor's change rather than snapping to it, so the grab offset is
        // kept: image at (10,0) grabbed at cursor (12,0), cursor moves to (15,0), delta 3, image
        // goes to (13,0).
        if (dragging)
        {
            if (app == null || app.cursor == null || app.cursor.worldCursor == null)
                return;

            Vector3 cursorPos =
                app.cursor.worldCursor.transform.localPosition;

            Vector3 cursorDelta =
                cursorPos - dragPoint;

            transform.localPosition += cursorDelta;

            // Advancing the reference point stops the same delta being applied again next frame.
            dragPoint = cursorPos;
        }
    }

    public void Select()
    {
        if (!CanInteract()) return;
        if (app.selectionManager == null) return;
        // Selection is only allowed while the selection manager is in Select mode.
        if (app.selectionManager.currentMode != SelectionManager.Mode.Select)
            return;

        selected = true;

        if (app.objectSelectManager != null)
        {
            app.objectSelectManager.SetTarget(gameObject);
        }

        if (TransformBox != null)
        {
            TransformBox.gameObject.SetActive(true);
        }

        if (app.menuManager != null)
        {
            // The menu manager is asked to deselect all other objects, with this one passed as the
            // exception.
            app.menuManager.DeselectObjectsExcept(gameObject);
        }

        if (app.helpText != null)
        {
            app.helpText.ClearHelpTexts(true);
            app.helpText.AddHelpText(new[]
            {
                new KeyValuePair<Sprite, string>(
                    app.helpText.DeleteKey,
                    "Delete"
                ),
                new KeyValuePair<Sprite, string>(
                    app.helpText.Duplicate,
                    "Duplicate"
                )
            });
        }

        if (app.ShapeEditor != null)
        {
            app.ShapeEditor.HideShapeEditor();
        }

        if (app.textEditor != null)
        {
            app.textEditor.CloseEditor();
        }
    }

    public void Deselect()
    {
        // The pen-canvas click reaches every image, so unselected ones return here at once.
        if (!selected) return;

        // Releases the pan script's interaction claim if this image holds it, so panning and
        // hovering of other objects work again.
        if (app != null &&
            app.panScript != null &&
            app.panScript.InteractingObj == gameObject)
        {
            app.panScript.InteractingObj = null;
        }

        if (TransformBox != null)
        {
            TransformBox.gameObject.SetActive(false);
        }

        selected = false;
        dragging = false;

        if (app != null && app.helpText != null)
        {
            app.helpText.ClearHelpTexts(true);
        }
    }

    public void Hover()
    {
        if (!CanHover()) return;

        isHovering = true;

        if (app.selectionManager != null &&
            app.selectionManager.currentMode == SelectionManager.Mode.Select &&
            app.helpText != null &&
            !selected)
        {
            app.helpText.AddHelpText(new[]
            {
                new KeyValuePair<Sprite, string>(
                    app.helpText.LeftMouseButton,
                    "Select / [Hold] Move"
                )
            });
        }
    }

    public void HoverExit()
    {
        isHovering = false;

        if (app != null &&
            app.helpText != null &&
            !selected)
        {
            // If the pointer left onto the pen canvas, that canvas's own hints are restored;
            // otherwise the hints are cleared.
            if (app.penCanvas != null && !app.penCanvas.ishovering)
            {
                app.helpText.ClearHelpTexts(true);
            }
            else if (app.penCanvas != null)
            {
                app.penCanvas.SetHelpTexts();
            }
        }
    }

    public void Drag()
    {
        if (!CanInteract()) return;

        if (isLocked)
            return;

        if (app.panScript == null || app.cursor == null)
            return;

        // Refuses while panning or while another object (or this one) already owns the
        // interaction.
        if (app.panScript.isPanning ||
            app.panScript.InteractingObj != null)
            return;

        if (app.tb != null &&
            app.tb.EditPrompt != null &&
            app.tb.EditPrompt.gameObject.activeSelf)
            return;

        if (app.selectionManager == null || app.selectionManager.currentMode != SelectionManager.Mode.Select)
            return;

        app.cursor.SetGridCursor(
            CursorManager.Mode.Move,
            100f,
            true,
            false,
            CursorManager.FollowMode.Snapped
        );

        // Claiming InteractingObj makes CanHover fail for every image and blocks other drags until
        // NoDrag or Deselect releases it.
        app.panScript.InteractingObj = gameObject;
        previousPosition = transform.localPosition;

        // Capture drag-start snapshot for undo
        prevImageData = SaveImageData();

        dragging = true;
        // Set before Update runs so the first frame's delta starts from the grab point.
        dragPoint =
            app.cursor.worldCursor.transform.localPosition;

        // The transform box is hidden during the move and shown again by NoDrag.
        if (TransformBox != null)
        {
            TransformBox.gameObject.SetActive(false);
        }

        if (app.helpText != null)
        {
            app.helpText.ClearHelpTexts(true);
        }

        if (app.ShapeEditor != null)
        {
            app.ShapeEditor.HideShapeEditor();
        }

        if (app.textEditor != null)
        {
            app.textEditor.CloseEditor();
        }
    }

    public void NoDrag()
    {
        if (app == null) return;

        if (app.panScript != null && app.panScript.InteractingObj == gameObject)
        {
            app.panScript.InteractingObj = null;
        }

        dragging = false;

        if (app.cursor != null)
        {
            app.cursor.Default();
        }

        if (TransformBox != null)
        {
            TransformBox.gameObject.SetActive(true);
        }

        // A plain click with no movement leaves the position unchanged, so it adds no undo entry.
        if (previousPosition != transform.localPosition)
        {
            RecordImageEditAction("[Image] Move");
        }

        // Reselects after the drop, restoring the help texts cleared when dragging began.
        Select();
    }

    public void ApplyFromFile(string filePath, int maxTextureSide = 2048)
    {
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            // Missing or undecodable files throw, unlike ApplyFromBase64, which logs and returns.
            throw new FileNotFoundException("Image file was not found.", filePath);
        }

        byte[] bytes = File.ReadAllBytes(filePath);
        // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image.
        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);

        if (!tex.LoadImage(bytes, false))
        {
            Destroy(tex);
            throw new Exception("Unable to load selected image.");
        }

        // ResizeIfNeeded returns the same instance when no scaling is needed, so the original is
        // destroyed only when a new texture was made.
        Texture2D finalTex = ResizeIfNeeded(tex, maxTextureSide);
        if (finalTex != tex)
        {
            Destroy(tex);
        }

        ApplyTexture(finalTex);
        imageName = Path.GetFileName(filePath);
    }

    public void ApplyFromBase64(string base64, string savedImageName = "")
    {
        if (string.IsNullOrEmpty(base64)) return;

        // Invalid Base64 makes Convert.FromBase64String throw a FormatException, which is not
        // caught here; an empty string leaves the current texture in place.
        byte[] bytes = Convert.FromBase64String(base64);
        Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!tex.LoadImage(bytes, false))
        {
            Destroy(tex);
            Debug.LogWarning("[InsertedImageScript] Failed to load image from Base64.");
            return;
        }

        // Unlike ApplyFromFile, no size cap is applied here.
        ApplyTexture(tex);
        imageName = savedImageName;
    }

    private void ApplyTexture(Texture2D texture)
    {
        if (texture == null) return;

        if (rawImage == null)
        {
            rawImage = GetComponent<RawImage>();
        }

        // The previous owned texture is destroyed before the new one is taken over; callers must
        // not destroy the texture they pass in.
        DestroyOwnedTexture();

        ownedTexture = texture;
        rawImage.texture = ownedTexture;
        rawImage.enabled = true;
        rawImage.raycastTarget = true;
    }

    private void DestroyOwnedTexture()
    {
        if (ownedTexture != null)
        {
            Destroy(ownedTexture);
            ownedTexture = null;
        }
    }

    public InsertedImageInfo GetSaveInfo()
    {
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }

        // GetImageBase64 re-encodes the whole texture to PNG on each call, so every snapshot
        // carries the full image.
        return new InsertedImageInfo(
            code,
            imageName,
            GetImageBase64(),
            transform.localPosition,
            rectTransform.sizeDelta,
            transform.localEulerAngles,
            GetOpacity(),
            sortingOrder,
            isLocked
        );
    }

    public void LoadFromInfo(InsertedImageInfo info)
    {
        if (info == null) return;

        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }

        // A missing code gets a fresh one so the restored image still has an identifier.
        code = string.IsNullOrEmpty(info.code) ? GenerateRandomCode("IMG", 15) : info.code;
        imageName = info.imageName;
        isLocked = info.locked;

        transform.localPosition = info.position;
        transform.localEulerAngles = info.rotation;

        // ApplyFromBase64 does not touch sizeDelta, so the saved size holds regardless of the
        // image's pixel size.
        rectTransform.sizeDelta = info.size;
        ApplyFromBase64(info.imageBase64, info.imageName);
        SetOpacity(info.opacity);
        // Sorting is applied last and adds a nested Canvas if there is none.
        ApplySorting(info.sortingOrder);
    }

    public string SaveImageData()
    {
        return JsonUtility.ToJson(GetSaveInfo());
    }

    public void RecordImageEditAction(string customLabel = null)
    {
        string current = SaveImageData();
        string label = string.IsNullOrEmpty(customLabel) ? "[Image] Edit" : customLabel;

        // Without a starting snapshot no action is recorded and prevImageData stays empty.
        if (string.IsNullOrEmpty(prevImageData))
        {
            Debug.Log("[Action Manager] Skipped Creating Image Action - No previous data.");
            return;
        }
        // Identical JSON means nothing changed, so no action is added and the unsaved flag is left
        // alone.
        if (current != prevImageData)
    {
        if (ActionManager.Instance != null)
        {
            ActionManager.EditPayload payload = new ActionManager.EditPayload
            {
                oldData = prevImageData,
                newData = current
            };

            ActionManager.Instance.AddAction(
                label,
                ActionManager.ActionType.Edit,
                JsonUtility.ToJson(payload),
                "InsertedImage"
            );
        }

        // Advancing the snapshot makes it the old state of the next edit.
        prevImageData = current;

        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }
    }

    public void SetOpacity(float opacity)
    {
        if (rawImage == null)
        {
            rawImage = GetComponent<RawImage>();
        }

        if (rawImage == null) return;

        Color c = rawImage.color;
        // Opacity is clamped to 0..1, so 1.4 becomes 1 and -0.2 becomes 0.
        c.a = Mathf.Clamp01(opacity);
        rawImage.color = c;
    }

    public float GetOpacity()
    {
        if (rawImage == null)
        {
            rawImage = GetComponent<RawImage>();
        }

        // Without a RawImage the image reports full opacity.
        return rawImage != null ? rawImage.color.a : 1f;
    }

    public void ApplySorting(int order)
    {
        sortingOrder = order;

        // A nested Canvas with overrideSorting draws this image on the "Shapes" layer at the given
        // order, whatever its sibling position.
        Canvas localCanvas = GetComponent<Canvas>();
        if (localCanvas == null)
        {
            localCanvas = gameObject.AddComponent<Canvas>();
        }

        if (GetComponent<GraphicRaycaster>() == null)
        {
            // The nested canvas needs its own GraphicRaycaster for the image to keep receiving
            // pointer events.
            gameObject.AddComponent<GraphicRaycaster>();
        }

        localCanvas.overrideSorting = true;
        localCanvas.sortingLayerName = "Shapes";
        localCanvas.sortingOrder = order;
    }

    public void LockImage()
    {
        isLocked = true;
    }

    public void UnlockImage()
    {
        isLocked = false;
    }

    public void HandleDelete(bool forceDelete = false)
    {
        // The Delete key acts only on a selected image; forceDelete lets other callers remove an
        // unselected one.
        if (!selected && !forceDelete) return;

        // The snapshot is taken before the object is destroyed; the action itself stores the full
        // JSON so an undo can rebuild the image.
        prevImageData = SaveImageData();

        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction(
                "[Image] Delete",
                ActionManager.ActionType.Delete,
                SaveImageData(),
                "InsertedImage"
            );
        }
        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }

        // Destroy runs at the end of the frame; OnDestroy then unsubscribes from the pen canvas
        // and frees the owned texture.
        Destroy(gameObject);
    }

    public string GetImageBase64()
    {
        if (rawImage == null || rawImage.texture == null) return "";

        // The displayed texture may not be CPU-readable, so it is copied through a RenderTexture
        // first.
        Texture2D readable = ToReadableTexture(rawImage.texture);
        try
        {
            return Convert.ToBase64String(readable.EncodeToPNG());
        }
        finally
        {
            // The temporary copy is destroyed even if PNG encoding throws.
            Destroy(readable);
        }
    }

    private Texture2D ToReadableTexture(Texture source)
    {
        RenderTexture temp = RenderTexture.GetTemporary(
            source.width,
            source.height,
            0,
            RenderTextureFormat.ARGB32
        );

        Graphics.Blit(source, temp);

        // ReadPixels reads from the active RenderTexture; the previous one is restored afterwards
        // so other rendering is not redirected.
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = temp;

        Texture2D readable = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false);
        readable.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
        readable.Apply();

        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(temp);

        return readable;
    }

    private Texture2D ResizeIfNeeded(Texture2D source, int maxSide)
    {
        if (source == null) return null;
        // A maxSide of zero or less turns resizing off.
        if (maxSide <= 0) return source;

        int width = source.width;
        int height = source.height;
        int largestSide = Mathf.Max(width, height);

        if (largestSide <= maxSide)
        {
            return source;
        }

        // The largest side is scaled to maxSide and aspect kept: 4000x3000 with maxSide 2048 gives
        // scale 0.512 and a 2048x1536 result.
        float scale = maxSide / (float)largestSide;
        int targetWidth = Mathf.RoundToInt(width * scale);
        int targetHeight = Mathf.RoundToInt(height * scale);

        RenderTexture temp = RenderTexture.GetTemporary(targetWidth, targetHeight, 0, RenderTextureFormat.ARGB32);
        Graphics.Blit(source, temp);

        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = temp;

        Texture2D resized = new Texture2D(targetWidth, targetHeight, TextureFormat.RGBA32, false);
        resized.ReadPixels(new Rect(0, 0, targetWidth, targetHeight), 0, 0);
        resized.Apply();

        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(temp);

        return resized;
    }

    /// <summary>
    /// Any active creation or measuring tool, or an open edit prompt, blocks selecting and
    /// dragging.
    /// </summary>
    private bool CanInteract()
    {
        if (app == null)
            return false;

        if (app.shapeTool != null && app.shapeTool.DrawMode)
            return false;

        if (app.assetTool != null && app.assetTool.isInCreateMode)
            return false;

        if (app.dimTool != null && app.dimTool.isDimensionTool)
            return false;

        if (app.drainageTool != null && app.drainageTool.placementType != DrainPlan.PlacementType.None)
            return false;

        if (app.tb != null &&
            app.tb.EditPrompt != null &&
            app.tb.EditPrompt.gameObject.activeSelf)
            return false;

        return true;
    }

    /// <summary>
    /// Unlike CanInteract, this also blocks during panning or while any object holds
    /// InteractingObj, and does not check the drainage tool.
    /// </summary>
    private bool CanHover()
    {
        if (app == null)
            return false;

        if (app.dimTool != null && app.dimTool.isDimensionTool)
            return false;

        if (app.tb != null &&
            app.tb.EditPrompt != null &&
            app.tb.EditPrompt.gameObject.activeSelf)
            return false;

        if (app.panScript != null)
        {
            if (app.panScript.isPanning ||
                app.panScript.InteractingObj != null)
            {
                return false;
            }
        }

        if (app.shapeTool != null && app.shapeTool.DrawMode)
            return false;

        if (app.assetTool != null && app.assetTool.isInCreateMode)
            return false;

        return true;
    }

    public string GenerateRandomCode(string prefix, int length = 15)
    {
        const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        StringBuilder sb = new StringBuilder(length);
        System.Random rand = new System.Random();
        for (int i = 0; i < length; i++)
        {
            sb.Append(chars[rand.Next(chars.Length)]);
        }

        // The result is the prefix, a hyphen, then length characters from the 62 letters and
        // digits, for example "IMG-" followed by 15 of them.
        return $"{prefix}-{sb}";
    }
}
