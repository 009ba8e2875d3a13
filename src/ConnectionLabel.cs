using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the chamber panel's connections list: a connection point's name and colour, and a
/// delete button.
/// </summary>
public class ConnectionLabel : MonoBehaviour
{
    public Button deleteButton;
    public TextMeshProUGUI nameText;
    public string chamberCode;

    public void Initialize(Color color, string name, Vector2 offset, string code)
    {
        throw new System.NotImplementedException("#5");
    }
}
