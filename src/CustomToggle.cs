/*
 * A toggle that turns a child named Arrow to 90 or -90 degrees around Z as it switches on or off,
 * and that can be switched off unless the mouse is over a child named DropDown.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomToggle : Toggle
{
    private GameObject arrow;
    private GameObject dropDown;

    /// <summary>
    /// This hides the base isOn, so only assignments made through a CustomToggle reference run this
    /// setter; the onValueChanged listener covers the rest.
    /// </summary>
    public new bool isOn
    {
        get => base.isOn;
        set
        {
            base.isOn = value;
            UpdateArrowRotation();
        }
    }

    public void UpdateArrowRotation(bool on)
    {
        if (arrow != null)
        {
            arrow.transform.rotation = Quaternion.Euler(0, 0, on ? 90 : -90);
        }
    }

    public void UpdateArrowRotation()
    {
        if (arrow != null)
        {
            arrow.transform.rotation = Quaternion.Euler(0, 0, isOn ? 90 : -90);
        }
    }

    public void DeselectToggle()
    {
        if (dropDown != null)
        {
            Vector2 mousePosition = Input.mousePosition;

            // A null camera suits a screen-space overlay canvas.
            if (RectTransformUtility.RectangleContainsScreenPoint(dropDown.GetComponent<RectTransform>(), mousePosition, null))
            {
                return;
            }
        }

        isOn = false;
    }

    protected override void Start()
    {
        base.Start();
        // Both children are looked up here, so the rotation methods do nothing before Start.
        arrow = transform.Find("Arrow")?.gameObject;
        dropDown = transform.Find("DropDown")?.gameObject;

        if (arrow != null)
        {
            UpdateArrowRotation();
        }

        onValueChanged.AddListener(OnToggleChanged);
    }

    private void OnToggleChanged(bool isOn)
    {
        UpdateArrowRotation();
    }

    protected override void OnDestroy()
    {
        onValueChanged.RemoveListener(OnToggleChanged);
        base.OnDestroy();
    }
}
