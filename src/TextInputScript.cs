/*
 * Wraps a TMP input field used as an on-canvas text label. It resizes its RectTransform to fit the
 * text on every edit and shows a border while selected. Edits are forwarded to a TextEditor and,
 * when the parent holds a DimensionScript, to that dimension's edit record. Select and Deselect
 * also set PlotTool's PlotInteractOverride, so selection state is shared with the plot tool.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextInputScript : MonoBehaviour
{
    public TMP_InputField inputField;
    public string textvalue;
    public GameObject border;
    public MoveObject moveobj;

    private DrainageTool draintool;
    private TextEditor texteditor;
    private DimensionScript dimensionScript;

    private PlotTool plotTool;
    void Start()
    {
        inputField.onValueChanged.AddListener(OnInputFieldValueChanged);

        texteditor = FindFirstObjectByType<TextEditor>();
        draintool = FindFirstObjectByType<DrainageTool>();
        plotTool = FindFirstObjectByType<PlotTool>();

        // Present only when this label sits under a dimension, and every use checks it for null.
        dimensionScript = transform.parent.GetComponent<DimensionScript>();

        border.SetActive(false);
    }

    public void Select()
    {
        // plotTool is not null-checked, so a PlotTool must be in the scene before Select or
        // Deselect runs.
        plotTool.PlotInteractOverride = true;
        border.SetActive(true);
        if (dimensionScript != null)
        {
            // Captures the text and the dimension state before editing starts; SendToTextEditor
            // later refreshes previousText and calls RecordEditAction.
            dimensionScript.previousText = inputField.text;
            dimensionScript.prevData = dimensionScript.SaveDimension();
            dimensionScript.Select();
        }
    }

    public void Deselect()
    {
        plotTool.PlotInteractOverride = false; 
        border.SetActive(false);
        if (dimensionScript != null)
        {
            dimensionScript.Deselect();
        }
    }

    public void UpdateSize()
    {
        // An empty field keeps its last size instead of collapsing.
        if (inputField.text != string.Empty)
        {
            Vector2 preferredValues = inputField.textComponent.GetPreferredValues();
            float newFontSize = inputField.textComponent.fontSize;
            // Margins and extra height scale with font size: at size 36 each side gets 6 units,
            // and the height gains 36/7, about 5.1.
            inputField.textComponent.margin = new Vector4(newFontSize / 6, 0, newFontSize / 6, 0);

            float width = preferredValues.x;
            float height = preferredValues.y + (newFontSize / 7);
            gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width,height);

            RectTransform rtTextComponent = inputField.textComponent.gameObject.GetComponent<RectTransform>();

            // Zeroed offsets make these rects match their anchors exactly, so they follow the new
            // size when anchored to stretch.
            rtTextComponent.offsetMin = new Vector2(0, 0);
            rtTextComponent.offsetMax = new Vector2(0, 0);

            foreach(Transform child in inputField.textViewport.gameObject.transform)
            {
                RectTransform rTranform = child.gameObject.GetComponent<RectTransform>();
                rTranform.offsetMin = new Vector2(0, 0);
                rTranform.offsetMax = new Vector2(0, 0);
            }
        }
    }

    public void SendToTextEditor()
    {
        if (texteditor != null)
        {
            RectTransform rtTextbox = inputField.gameObject.GetComponent<RectTransform>();
            texteditor.SendInputField(inputField, rtTextbox);
        }
        if (dimensionScript != null)
        {
            dimensionScript.previousText = inputField.text;
            dimensionScript.RecordEditAction();
        }
    }

    private void OnInputFieldValueChanged(string value)
    {
        textvalue = value;
        UpdateSize();
    }

    public void SetText(string text)
    {
        this.inputField.text = text;
    }
}
