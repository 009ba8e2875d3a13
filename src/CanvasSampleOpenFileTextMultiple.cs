/*
 * Lets a button open a multi-select file picker with no extension filter and show the joined text
 * of the chosen files in output. OnClick converts each path to a file URI, and the coroutine reads
 * the files one after another.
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
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, IPointerDownHandler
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
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
        if (paths.Length > 0)
        {
            var paramUrlArr = new List<string>(paths.Length);
            foreach (string url in paths)
                paramUrlArr.Add(new System.Uri(url).AbsoluteUri);
            StartCoroutine(OutputRoutine(paramUrlArr.ToArray()));
        }
    }

    private IEnumerator OutputRoutine(string[] urlArr)
    {
        string outputText = "";
        // Each request is awaited before the next starts, so texts are appended in the order the
        // picker returned them, with no separator. For files holding "a" and "b", output becomes
        // "ab".
        for (int i = 0; i < urlArr.Length; i += 1)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(urlArr[i]))
            {
                yield return request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    outputText += request.downloadHandler.text;
                }
                else
                {
                    // A failed file is logged and skipped, and the loop goes on with the rest.
                    Debug.LogError("Error loading file: " + request.error);
                }
            }
        }
        // output is set once, after every request has finished.
        output.text = outputText;
    }
}
