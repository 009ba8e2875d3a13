/*
 * Routes every edit in the size, distance and material input fields to one shared update method,
 * registering the listeners when the component starts.
 */
using TMPro;
using UnityEngine;

public class LineProperties : MonoBehaviour
{
    public TMP_InputField SizeInput;
    public TMP_InputField DistanceInput;
    public TMP_InputField MaterialInput;

    private Toolbar toolbar;
    private ReferenceScript Current;

    private void Start()
    {
        toolbar = FindFirstObjectByType<Toolbar>();
        SizeInput.onValueChanged.AddListener(OnValueChanged);
        DistanceInput.onValueChanged.AddListener(OnValueChanged);
        MaterialInput.onValueChanged.AddListener(OnValueChanged);
    }
    /// <summary>
    /// The new text is ignored, so a change in any of the three fields leads to the same update
    /// call.
    /// </summary>
    private void OnValueChanged(string value)
    {
        UpdateLineProperties();
    }
    public void UpdateLineProperties()
    {
    }
}
