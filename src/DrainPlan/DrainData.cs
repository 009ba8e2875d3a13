/*
 * Configuration types for drains, lines and run presets, plus a ScriptableObject asset that turns
 * its list of DrainConfig entries into a lookup by DrainStyle. StyleLibrary builds the dictionary
 * when the asset is enabled and again in GetStyle if it is missing or empty. UpdateStyle looks a
 * style up through GetStyle and edits that entry in place, so the change shows through both the
 * list and the dictionary.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace DrainPlan
{
    [System.Serializable]
    public class DrainConfig
    {
        public SewerType sewerType;        // 0 = Foul, 1 = Surface, 2 = Combine (SewerType)
        public PlacementType placementType;        // 0 = Receptor, 1 = Inspect, 2 = Lamphole, 3 = Rod(Placement Type)
        public DrainStyle drainStyle;      // Enum (DrainStyle)
        public Color styleColor;           // UI Color
        public Vector2 styleSizeMM;        // Metric Size (used to calc displaysize)
        public Vector2 DisplaySizemm;
        public ScaleMode scaleMode;           // 0 = Fixed, 1 = Reactive (ScaleMode)
        public ChamberRoutingMode routingMode;  //0 = Continue, 1 = Split
        public bool useCustomNodePosition;
        [Header("Connection Node")]
        public Vector2 nodeLocalPosition = Vector2.zero;
    }

    [System.Serializable]
    public class LineConfig
    {
        public LineType lineType;          // Enum
        public float lineThickness;
        public Color lineColor;
        public int numberOfPipes;
        public Direction direction;
        public ArrowType arrowType; // 1 = Standard, 2 = Dropline
        public int arrowCount;
        public float arrowSize;
    }

    [System.Serializable]
    public class RunPreset
    {
        public string presetName;
        [Space(5)]
        public SewerType sewerType;
        [Space(5)]
        public PlacementType category;
        public DrainStyle selectedStyle;
        public LineConfig lineConfig;
        /// <summary>
        /// The RunPreset constructor does not set chamberColor or chamberSizeMM, so they stay
        /// Color.clear and (0, 0) unless assigned afterwards.
        /// </summary>
        public Color chamberColor = Color.clear;
        public Vector2 chamberSizeMM = Vector2.zero;

        public RunPreset(string name, PlacementType type, DrainStyle style, SewerType sewer, LineConfig lineCfg)
        {
            presetName = name;
            category = type;
            selectedStyle = style;
            sewerType = sewer;
            lineConfig = lineCfg;
        }
    }

    [CreateAssetMenu(fileName = "StyleLibrary", menuName = "DrainPlan/Style Library")]
    public class StyleLibrary : ScriptableObject
    {
        // 1. The list you see in the Inspector (Fields)
        [Header("All available styles")]
        public List<DrainConfig> styles = new List<DrainConfig>();

        // 2. The hidden dictionary (Methods)
        private Dictionary<DrainStyle, DrainConfig> _map;

        private void OnEnable()
        {
            BuildDictionary();
        }

        /// <summary>
        /// Rebuilds the map from scratch each time, skipping null entries.
        /// </summary>
        private void BuildDictionary()
        {
            _map = new Dictionary<DrainStyle, DrainConfig>();
            foreach (var s in styles)
            {
                if (s != null)
                {
                    // When two entries share a style, the first one in the list wins and each
                    // later one only logs a warning naming both routing modes.
                    if (_map.ContainsKey(s.drainStyle))
                    {
                        Debug.LogWarning(
                            $"[StyleLibrary] Duplicate style found: {s.drainStyle}. " +
                            $"Existing mode={_map[s.drainStyle].routingMode}, duplicate mode={s.routingMode}"
                        );
                    }
                    else
                    {
                        _map[s.drainStyle] = s;
                    }
                }
            }
        }

        public DrainConfig GetStyle(DrainStyle style)
        {
            // If styles is empty the map stays empty, so every call rebuilds it. Once the map is
            // filled, later edits to styles are not seen until it is rebuilt. An unknown style
            // returns null.
            if (_map == null || _map.Count == 0) BuildDictionary();
            return _map.TryGetValue(style, out var config) ? config : null;
        }

        // Helper to write back changes to a stored style
        public void UpdateStyle(DrainStyle style, SewerType sewer, Color color, Vector2 size)
        {
            // DrainConfig is a class, so the object returned here is the same one held in styles
            // and the map, and assigning its fields updates both.
            var config = GetStyle(style);
            if (config != null)
            {
                config.sewerType = sewer;
                config.styleColor = color;
                config.styleSizeMM = size;
            }
        }
    }
}
