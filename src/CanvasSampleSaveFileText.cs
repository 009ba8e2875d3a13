/*
 * Lets a button save a fixed sample string. OnClick asks for a path through a save dialog that
 * defaults to the name sample with extension txt, then writes _data there.
 */
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    private string _data = "Example text created by StandaloneFileBrowser";

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    // Listen OnClick event
    // C#
    public void OnClick()
    {
        string path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
        // A null or empty path writes nothing; otherwise File.WriteAllText replaces any existing
        // file.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllText(path, _data);
        }
    }
}
