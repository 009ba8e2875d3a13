using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The title block fields shown in export mode.
/// </summary>
public class TitleBlockScript : MonoBehaviour
{
    public List<GameObject> blocks = new List<GameObject>();

    public void ImportBlock(string title, string value, bool isDefault)
    {
        throw new System.NotImplementedException("#9");
    }
}
