using System;
using System.Collections.Generic;
using DrainPlan;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The export legend: one LegendKeyScript key per line style, chamber style or asset used in the
/// drawing. Keys sit in a container two levels below this object.
/// </summary>
public class LegendScript : MonoBehaviour
{
    /// <summary>
    /// The legend part of a saved drawing.
    /// </summary>
    [Serializable]
    public class LegendSaveData
    {
        public List<LegendKeyData> keys = new List<LegendKeyData>();
        public bool hasManualSize;
        public Vector2 size;
    }

    /// <summary>
    /// One key: the dictionary it belongs to ("Line", "Style" or "Asset"), its unique key, the icon
    /// sprite name and colour, and its label.
    /// </summary>
    [Serializable]
    public class LegendKeyData
    {
        public string category;
        public string key;
        public string iconName;
        public string iconColour;
        public string defaultLabel;
        public string label;
        public bool hasCustomLabel;
    }

    const string LineCategory = "Line";
    const string StyleCategory = "Style";
    const string AssetCategory = "Asset";

    [SerializeField] private UIServiceHub app;

    [Header("Keys")]
    public GameObject LegendKeyPrefab;
    /// <summary>
    /// The direct child of this object that holds the keys (LegendKeyScript expects its
    /// LegendScript two parents up).
    /// </summary>
    public RectTransform KeyContainer;

    [Header("Line icons (sprite names DefaultLine, DashedLine, DottedLine, DashDottedLine)")]
    public Sprite DefaultLineSprite;
    public Sprite DashedLineSprite;
    public Sprite DottedLineSprite;
    public Sprite DashDottedLineSprite;

    [Header("Manual resize")]
    public Vector2 minLegendSize = new Vector2(150f, 80f);
    public Vector2 maxLegendSize = new Vector2(1200f, 1000f);

    /// <summary>
    /// The keys in display order.
    /// </summary>
    public List<GameObject> LegendList = new List<GameObject>();

    /// <summary>
    /// The key objects present, by unique key: line styles (GetKeyForLineStyle), chamber styles
    /// and assets. A key removed by hand keeps its entry, empty.
    /// </summary>
    public Dictionary<string, GameObject> LineTypes = new Dictionary<string, GameObject>();
    public Dictionary<string, GameObject> Styles = new Dictionary<string, GameObject>();
    public Dictionary<string, GameObject> Assets = new Dictionary<string, GameObject>();

    bool layoutPending;
    bool isResizing;
    bool hasManualSize;
    Vector2 resizeStartSize;
    Vector2 resizeStartPointer;

    void LateUpdate()
    {
        if (layoutPending)
        {
            layoutPending = false;
            LayoutKeys();
        }
    }

    /// <summary>
    /// Line styles are keyed by type and colour together, so two lines of one type but different
    /// colours get separate keys.
    /// </summary>
    public string GetKeyForLineStyle(LineType type, Color color)
    {
        return type.ToString() + "_" + ColorUtility.ToHtmlStringRGBA(color);
    }

    /// <summary>
    /// Puts the key objects in the hierarchy in the order of LegendList.
    /// </summary>
    public void ApplyLegendOrder()
    {
        int index = 0;
        foreach (GameObject key in LegendList)
        {
            if (key == null) continue;
            key.transform.SetSiblingIndex(index);
            index++;
        }
    }

    /// <summary>
    /// The layout runs once at the end of the frame, however many changes asked for it.
    /// </summary>
    public void ScheduleLegendLayout()
    {
        layoutPending = true;
    }

    /// <summary>
    /// Adds a key for every line style, chamber style and asset in the drawing that has none yet.
    /// Without keepExisting the legend is rebuilt from scratch, dropping removed keys and edited
    /// labels.
    /// </summary>
    public void ConfigureLegend(bool keepExisting)
    {
        if (!keepExisting)
        {
            ClearKeys();
        }

        if (app == null) app = FindFirstObjectByType<UIServiceHub>();
        if (app == null)
        {
            return;
        }

        if (app.drainageTool != null && app.drainageTool.lineparent != null)
        {
            foreach (lineController lc in app.drainageTool.lineparent.GetComponentsInChildren<lineController>(true))
            {
                Color col = lc.LineColor;
                string key = GetKeyForLineStyle(lc.lineType, col);
                if (LineTypes.ContainsKey(key)) continue;
                LineTypes[key] = CreateKey(GetLineSprite(lc.lineType), col, GetLineLabel(lc));
            }
        }

        if (app.drainageTool != null && app.drainageTool.dotparent != null)
        {
            foreach (ChamberProperties cp in app.drainageTool.dotparent.GetComponentsInChildren<ChamberProperties>(true))
            {
                // Bends, blind points and nodes are joints of a run, not chambers of the key.
                if (cp.isBend || cp.ChamberBlind) continue;
                if (cp.drainStyle == DrainStyle.None || cp.drainStyle == DrainStyle.Point || cp.drainStyle == DrainStyle.Node) continue;

                Sprite sprite = cp.ChamberImage != null ? cp.ChamberImage.sprite : null;
                string key = sprite != null ? sprite.name : cp.drainStyle.ToString();
                if (Styles.ContainsKey(key)) continue;
                Styles[key] = CreateKey(sprite, cp.chamberColor, GetStyleLabel(cp.drainStyle));
            }
        }

        if (app.assetTool != null && app.assetTool.foliageParent != null)
        {
            foreach (Transform child in app.assetTool.foliageParent)
            {
                Image image = child.GetComponent<Image>();
                if (image == null || image.sprite == null) continue;
                string key = image.sprite.name;
                if (Assets.ContainsKey(key)) continue;
                Assets[key] = CreateKey(image.sprite, Color.white, key);
            }
        }

        ApplyLegendOrder();
        ScheduleLegendLayout();
    }

    public void BeginManualResize(PointerEventData eventData)
    {
        RectTransform rect = transform as RectTransform;
        if (rect == null || eventData == null) return;

        isResizing = true;
        resizeStartSize = rect.sizeDelta;
        resizeStartPointer = eventData.position;
    }

    /// <summary>
    /// The handle sits at the bottom right: dragging right widens the legend, dragging down makes
    /// it taller.
    /// </summary>
    public void UpdateManualResize(PointerEventData eventData)
    {
        RectTransform rect = transform as RectTransform;
        if (!isResizing || rect == null || eventData == null) return;

        Vector2 delta = eventData.position - resizeStartPointer;
        Vector2 size = new Vector2(
            Mathf.Clamp(resizeStartSize.x + delta.x, minLegendSize.x, maxLegendSize.x),
            Mathf.Clamp(resizeStartSize.y - delta.y, minLegendSize.y, maxLegendSize.y));
        rect.sizeDelta = size;
        hasManualSize = true;
        ScheduleLegendLayout();
    }

    public void EndManualResize()
    {
        if (!isResizing) return;
        isResizing = false;
        ScheduleLegendLayout();

        if (app != null && app.saveManager != null)
        {
            app.saveManager.hasUnsavedChanges = true;
        }
    }

    // ── Save and load ─────────────────────────────────────────────────────

    public LegendSaveData GetSaveData()
    {
        LegendSaveData data = new LegendSaveData();
        RectTransform rect = transform as RectTransform;
        data.hasManualSize = hasManualSize;
        data.size = rect != null ? rect.sizeDelta : Vector2.zero;

        foreach (GameObject keyObj in LegendList)
        {
            if (keyObj == null) continue;
            LegendKeyScript key = keyObj.GetComponent<LegendKeyScript>();
            if (key == null) continue;

            string category = null, uniqueKey = null;
            FindEntry(keyObj, ref category, ref uniqueKey);

            data.keys.Add(new LegendKeyData
            {
                category = category ?? "",
                key = uniqueKey ?? "",
                iconName = key.Icon != null && key.Icon.sprite != null ? key.Icon.sprite.name : "",
                iconColour = key.Icon != null ? "#" + ColorUtility.ToHtmlStringRGBA(key.Icon.color) : "#FFFFFFFF",
                defaultLabel = key.DefaultLabel,
                label = key.KeyText != null ? key.KeyText.text : key.DefaultLabel,
                hasCustomLabel = key.HasCustomLabel
            });
        }
        return data;
    }

    /// <summary>
    /// Rebuilds the keys of a loaded drawing in their saved order, with their saved labels. A
    /// drawing saved without legend keys leaves the legend empty, so export mode configures it.
    /// </summary>
    public void LoadSaveData(LegendSaveData data)
    {
        ClearKeys();
        if (data == null) return;

        RectTransform rect = transform as RectTransform;
        hasManualSize = data.hasManualSize;
        if (hasManualSize && rect != null)
        {
            rect.sizeDelta = data.size;
        }

        if (data.keys == null) return;
        foreach (LegendKeyData keyData in data.keys)
        {
            if (keyData == null) continue;

            Color col = Color.white;
            if (!string.IsNullOrEmpty(keyData.iconColour)) ColorUtility.TryParseHtmlString(keyData.iconColour, out col);

            GameObject keyObj = CreateKey(FindSprite(keyData.category, keyData.iconName), col, keyData.defaultLabel);
            if (keyObj == null) continue;

            LegendKeyScript key = keyObj.GetComponent<LegendKeyScript>();
            key.SetImportedLabel(keyData.defaultLabel, keyData.label, keyData.hasCustomLabel);

            string uniqueKey = string.IsNullOrEmpty(keyData.key) ? keyObj.GetInstanceID().ToString() : keyData.key;
            switch (keyData.category)
            {
                case LineCategory: LineTypes[uniqueKey] = keyObj; break;
                case AssetCategory: Assets[uniqueKey] = keyObj; break;
                default: Styles[uniqueKey] = keyObj; break;
            }
        }

        ApplyLegendOrder();
        ScheduleLegendLayout();
    }

    // ── Keys ──────────────────────────────────────────────────────────────

    private GameObject CreateKey(Sprite icon, Color colour, string label)
    {
        if (LegendKeyPrefab == null)
        {
            Debug.LogWarning("[LegendScript] No legend key prefab set.");
            return null;
        }

        Transform parent = KeyContainer != null ? KeyContainer : transform;
        GameObject keyObj = Instantiate(LegendKeyPrefab, parent);
        keyObj.name = label;
        keyObj.SetActive(true);

        LegendKeyScript key = keyObj.GetComponent<LegendKeyScript>();
        if (key != null)
        {
            if (key.Icon != null)
            {
                key.Icon.sprite = icon;
                key.Icon.color = colour;
            }
            key.InitialiseLabel(label);
        }

        LegendList.Add(keyObj);
        return keyObj;
    }

    private void ClearKeys()
    {
        foreach (GameObject keyObj in LegendList)
        {
            if (keyObj != null) Destroy(keyObj);
        }
        LegendList.Clear();
        LineTypes.Clear();
        Styles.Clear();
        Assets.Clear();
        ScheduleLegendLayout();
    }

    private void LayoutKeys()
    {
        LegendList.RemoveAll(k => k == null);
        ApplyLegendOrder();

        if (KeyContainer != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(KeyContainer);
        }

        foreach (GameObject keyObj in LegendList)
        {
            LegendKeyScript key = keyObj.GetComponent<LegendKeyScript>();
            if (key != null) key.RefreshMoveButtons();
        }
    }

    private void FindEntry(GameObject keyObj, ref string category, ref string uniqueKey)
    {
        foreach (var pair in LineTypes)
            if (pair.Value == keyObj) { category = LineCategory; uniqueKey = pair.Key; return; }
        foreach (var pair in Styles)
            if (pair.Value == keyObj) { category = StyleCategory; uniqueKey = pair.Key; return; }
        foreach (var pair in Assets)
            if (pair.Value == keyObj) { category = AssetCategory; uniqueKey = pair.Key; return; }
    }

    private Sprite GetLineSprite(LineType type)
    {
        switch (type)
        {
            case LineType.Dashed: return DashedLineSprite;
            case LineType.Dotted: return DottedLineSprite;
            case LineType.Hybrid: return DashDottedLineSprite;
            default: return DefaultLineSprite;
        }
    }

    /// <summary>
    /// The icon of a loaded key: line sprites are the legend's own, chamber and asset sprites are
    /// found on the objects of the drawing by name.
    /// </summary>
    private Sprite FindSprite(string category, string spriteName)
    {
        if (string.IsNullOrEmpty(spriteName)) return null;

        foreach (Sprite s in new[] { DefaultLineSprite, DashedLineSprite, DottedLineSprite, DashDottedLineSprite })
        {
            if (s != null && s.name == spriteName) return s;
        }

        if (app == null) return null;

        if (app.saveManager != null)
        {
            if (app.saveManager.BushSprite != null && app.saveManager.BushSprite.name == spriteName) return app.saveManager.BushSprite;
            if (app.saveManager.TreeSprite != null && app.saveManager.TreeSprite.name == spriteName) return app.saveManager.TreeSprite;
        }

        Transform[] parents =
        {
            app.drainageTool != null ? app.drainageTool.dotparent : null,
            app.assetTool != null ? app.assetTool.foliageParent : null
        };
        foreach (Transform parent in parents)
        {
            if (parent == null) continue;
            foreach (Image image in parent.GetComponentsInChildren<Image>(true))
            {
                if (image.sprite != null && image.sprite.name == spriteName) return image.sprite;
            }
        }
        return null;
    }

    private string GetLineLabel(lineController lc)
    {
        string label = lc.sewerType + " Drain";
        if (lc.lineType != LineType.Default) label += " (" + lc.lineType + ")";
        return label;
    }

    private string GetStyleLabel(DrainStyle style)
    {
        string name = style.ToString();
        if (name.StartsWith("MH_")) return "Manhole";
        if (name.StartsWith("IC_")) return "Inspection Chamber";

        // CamelCase names are spaced: "RoddingEye" gives "Rodding Eye".
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1])) sb.Append(' ');
            sb.Append(name[i] == '_' ? ' ' : name[i]);
        }
        return sb.ToString();
    }
}
