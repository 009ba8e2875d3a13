/*
 * Lets a button open a one-file picker limited to txt and show that file's text in output. OnClick
 * is registered in Start and passes the chosen path to a coroutine that reads the file through
 * UnityWebRequest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
{
    public Text output;

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Title", "", "txt", false);
        if (paths.Length > 0)
        {
            // Uri.AbsoluteUri turns the local path into a file URI, the form UnityWebRequest.Get
            // can read from disk.
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url)
    {
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();
            // On failure, output keeps its previous text.
            if (request.result == UnityWebRequest.Result.Success)
            {
                output.text = request.downloadHandler.text;
            }
            else
            {
                Debug.LogError("Error loading text: " + request.error);
            }
        }
    }
}
