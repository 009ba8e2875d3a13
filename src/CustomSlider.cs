/*
 * Extends the standard slider so that each value is snapped to a grid, shown in a child TMP input
 * field, and can be set by typing into that field. Snapping happens in the overridden Set and
 * again in the drag and pointer-up handlers, and the text is rebuilt from the snapped value each
 * time. For right-to-left sliders the shown number is maxValue minus the slider value, and typed
 * input is converted back the same way. Awake wires the value-change and end-edit listeners and
 * fills in the first text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CustomSlider : Slider
{
    [Header("Custom Slider Settings")]
    [SerializeField] private int decimalPlaces = 1;
    [SerializeField] private float interval = 0.1f;
    [SerializeField] private bool displayPercentage = false;

    /// <summary>
    /// Set while the change handler assigns value itself, so the nested onValueChanged call returns
    /// without work.
    /// </summary>
    private bool _isSnapping = false;

    protected override void Awake()
    {
        base.Awake();

        onValueChanged.AddListener(OnSliderValueChanged);

        TMP_InputField inputField = GetComponentInChildren<TMP_InputField>();
        if (inputField != null)
            inputField.onEndEdit.AddListener(OnInputFieldEndEdit);

        // Example: maxValue 1 and value 0.3 on a right-to-left slider shows 0.7.
        float displayValue = direction == Direction.RightToLeft ? maxValue - value : value;
        UpdateText(displayValue);
    }

    private void OnSliderValueChanged(float sliderValue)
    {
        if (_isSnapping)
            return;

        float snappedValue = SnapValue(sliderValue);

        _isSnapping = true;
        value = snappedValue;
        _isSnapping = false;

        float displayValue = direction == Direction.RightToLeft ? maxValue - snappedValue : snappedValue;
        UpdateText(displayValue);
    }

    private float SnapValue(float input)
    {
        // Rounds to decimalPlaces digits, then to the nearest multiple of interval: with 1 digit
        // and interval 0.25, 0.37 becomes 0.4, which is 1.6 steps, rounded to 2 steps, giving 0.5.
        // A zero interval yields NaN.
        return Mathf.Round(Mathf.Round(input * Mathf.Pow(10, decimalPlaces)) / Mathf.Pow(10, decimalPlaces) / interval) * interval;
    }

    protected override void Set(float input, bool sendCallback = true)
    {
        // Slider routes value assignments through Set, so snapping applies before base.Set clamps
        // to the min and max range.
        base.Set(SnapValue(input), sendCallback);
    }

    private void UpdateText(float displayValue)
    {
        TMP_InputField inputField = GetComponentInChildren<TMP_InputField>();
        if (inputField != null)
        {
            if (displayPercentage)
            {
                // A display value of 0.25 is written as 25%.
                inputField.text = (displayValue * 100f).ToString("F0") + "%";
            }
            else
            {
                inputField.text = displayValue.ToString("F" + decimalPlaces);
            }
        }
    }

    public void OnInputFieldEndEdit(string rawText)
    {
        // Blank or unparseable input is discarded by rewriting the text from the current value.
        if (string.IsNullOrWhiteSpace(rawText))
        {
            float current = direction == Direction.RightToLeft ? maxValue - value : value;
            UpdateText(current);
            return;
        }

        float parsedValue;
        if (!float.TryParse(rawText.Replace("%", "").Trim(), out parsedValue))
        {
            float displayValue = direction == Direction.RightToLeft ? maxValue - value : value;
            UpdateText(displayValue);
            return;
        }

        // Percent input is scaled back to a fraction, so 40% becomes 0.4.
        if (displayPercentage)
            parsedValue /= 100f;

        float actualValue = direction == Direction.RightToLeft ? maxValue - parsedValue : parsedValue;
        float snappedValue = SnapValue(actualValue);
        // Assigning value raises onValueChanged, and the text is then written again from the
        // clamped result.
        value = snappedValue;
        UpdateText(direction == Direction.RightToLeft ? maxValue - value : value);
    }

    public void SetValueAndUpdateText(float newValue, bool useInvertedValue = false)
    {
        float snappedValue = SnapValue(newValue);
        SetValueWithoutNotify(snappedValue);

        // useInvertedValue picks the mirrored display on its own, regardless of the slider's
        // direction.
        float displayValue = useInvertedValue ? maxValue - snappedValue : snappedValue;
        UpdateText(displayValue);
    }

    public void SetSliderWithoutNotify(CustomSlider slider)
    {
        // Copies the other slider's value without raising this slider's onValueChanged, and shows
        // it unmirrored.
        SetValueAndUpdateText(slider.value);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);

        float snappedValue = SnapValue(value);
        // Only a value off the grid is rewritten, and listeners are not notified.
        if (!Mathf.Approximately(value, snappedValue))
        {
            SetValueWithoutNotify(snappedValue);

            float displayValue = direction == Direction.RightToLeft ? maxValue - snappedValue : snappedValue;
            UpdateText(displayValue);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);

        float snappedValue = SnapValue(value);
        if (!Mathf.Approximately(value, snappedValue))
        {
            SetValueWithoutNotify(snappedValue);

            float displayValue = direction == Direction.RightToLeft ? maxValue - snappedValue : snappedValue;
            UpdateText(displayValue);
        }
    }
}
