using System;
using System.Collections.Generic;
using DrainPlan;
using UnityEngine;
using UnityEngine.EventSystems;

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
    }

    /// <summary>
    /// The keys in display order.
    /// </summary>
    public List<GameObject> LegendList = new List<GameObject>();

    /// <summary>
    /// The key objects present, by unique key: line styles (GetKeyForLineStyle), chamber styles
    /// and assets.
    /// </summary>
    public Dictionary<string, GameObject> LineTypes = new Dictionary<string, GameObject>();
    public Dictionary<string, GameObject> Styles = new Dictionary<string, GameObject>();
    public Dictionary<string, GameObject> Assets = new Dictionary<string, GameObject>();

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

    public void ScheduleLegendLayout()
    {
        throw new System.NotImplementedException("#9");
    }

    public void ConfigureLegend(bool keepExisting)
    {
        throw new System.NotImplementedException("#9");
    }

    public void BeginManualResize(PointerEventData eventData)
    {
        throw new System.NotImplementedException("#9");
    }

    public void UpdateManualResize(PointerEventData eventData)
    {
        throw new System.NotImplementedException("#9");
    }

    public void EndManualResize()
    {
        throw new System.NotImplementedException("#9");
    }
}
