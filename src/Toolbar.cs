using TMPro;
using UnityEngine;

/// <summary>
/// The main tool bar: picks the active drawing tool and holds the prompts shown over the canvas.
/// </summary>
public class Toolbar : MonoBehaviour
{
    /// <summary>
    /// Same member order as RoadToolSelector.RoadStyle, which is cast to this by number.
    /// </summary>
    public enum RoadStyle
    {
        Tarmac,     //0
        Default,   //1
        Brick    //2
    }

    [Header("Prompts")]
    public GameObject EditPrompt;
    public GameObject LinePropertiesToolTipPrompt;

    [Header("Coordinates")]
    public TextMeshProUGUI TextCoordinates;

    public void AddReferenceImage()
    {
        throw new System.NotImplementedException("#10");
    }

    public bool isUsingEnvironmentTools()
    {
        throw new System.NotImplementedException("#3");
    }

    public void SetRoadStyle(RoadStyle style, string roadType)
    {
        throw new System.NotImplementedException("#3");
    }
}
