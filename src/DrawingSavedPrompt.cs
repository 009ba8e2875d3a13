/*
 * Shows a confirmation panel naming the saved file and hides it again after two seconds using a
 * coroutine; the panel is hidden when the object starts.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class DrawingSavedPrompt : MonoBehaviour
{
    public TextMeshProUGUI prompt_text;
    public GameObject Prompt;

    private void Start()
    {
        Prompt.SetActive(false);
    }

    public void InitPrompt(string filename)
    {
        Prompt.SetActive(true);
        prompt_text.text = "'" + filename + "' Saved Successfully";
        StartCoroutine(DisablePrompt());
    }

    public IEnumerator DisablePrompt()
    {
        yield return new WaitForSeconds(2f);
        Prompt.SetActive(false);
    }
}
