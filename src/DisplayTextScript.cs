using TMPro;
using UnityEngine;

public class DisplayTextScript : MonoBehaviour
{
    private TextMeshProUGUI display_text; // Reference to the Text component
    
    private void Start()
    {
        // Find the Text component on the GameObject
        display_text = GetComponent<TextMeshProUGUI>();
    }

    public void SetDisplayText(string text)
    {
        if (display_text == null)
            display_text = GetComponent<TextMeshProUGUI>();

        // Check if the Text component is found
        if (display_text != null)
        {
            // Display the text in the Text component
            display_text.text = text;
        }
    }
}
