/*
 * Shows a UI prompt once the pointer has rested on this object for hoverThreshold seconds, and
 * hides it on exit or click. The pointer handlers set the hover flag and reset the timer, and
 * Update adds frame time while hovering.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class HoverPrompt : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Prompt Settings")]
    public GameObject promptObject;  // The UI element to show when hovering
    public float hoverThreshold = 1.5f;  // Time in seconds before showing prompt

    [Header("Text Settings")]
    public bool useText;
    public TMP_Text promptText;  // UI text component for showing hover info
    [TextArea] public string hoverText;  // Text to display when hovering
    [TextArea] public string defaultText;  // Default text when not hovering
    
    private bool isHovering;
    private float hoverTimer;

    private void Update()
    {
        if (isHovering)
        {
            hoverTimer += Time.deltaTime;
            // Past the threshold, ShowPrompt repeats every frame until exit or click; at 60 fps a
            // 1.5 s threshold takes about 90 frames.
            if (hoverTimer >= hoverThreshold)
            {
                ShowPrompt();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovering = true;
        hoverTimer = 0f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovering = false;
        hoverTimer = 0f;
        HidePrompt();
    }

    /// <summary>
    /// A click hides the prompt like an exit, and it returns only after the pointer leaves and
    /// re-enters.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        isHovering = false;
        hoverTimer = 0f;
        HidePrompt();
    }

    private void ShowPrompt()
    {
        if (promptObject != null)
        {
            promptObject.SetActive(true);
        }
        
        if (useText && promptText != null && !string.IsNullOrEmpty(hoverText))
        {
            promptText.text = hoverText;
        }
    }

    private void HidePrompt()
    {
        if (promptObject != null)
        {
            promptObject.SetActive(false);
        }
        
        // An empty defaultText leaves hoverText showing after hiding.
        if (useText && promptText != null && !string.IsNullOrEmpty(defaultText))
        {
            promptText.text = defaultText;
        }
    }
}
