using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The drawing area: whether the pointer is over it, and the left click on empty canvas that
/// deselects objects.
/// </summary>
public class PenCanvas : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    /// <summary>
    /// Whether the pointer is over the canvas or over an object drawn on it: the objects' parents sit beside the
    /// canvas on the plan, so the pointer's exit from the canvas onto them does not end the hover.
    /// </summary>
    public bool ishovering => pointer != null && pointer.pointerCurrentRaycast.gameObject != null
        && pointer.pointerCurrentRaycast.gameObject.transform.IsChildOf(transform.parent);

    // The input module's data for the pointer, which it updates every frame.
    private PointerEventData pointer;

    public event Action OnPenCanvasLeftClickEvent;

    private UIServiceHub app;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointer = eventData;
        SetHelpTexts();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointer = eventData;
    }

    /// <summary>
    /// A left click on the empty canvas; a press that was dragged (a pan) is not a click.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        EventSystem es = EventSystem.current;
        float threshold = es != null ? es.pixelDragThreshold : 10f;
        if ((eventData.position - eventData.pressPosition).sqrMagnitude > threshold * threshold)
        {
            return;
        }

        OnPenCanvasLeftClickEvent?.Invoke();
    }

    /// <summary>
    /// The help bar for the empty canvas: what the mouse and the arrow keys do here.
    /// </summary>
    public void SetHelpTexts()
    {
        if (app == null)
        {
            app = FindFirstObjectByType<UIServiceHub>();
        }
        HelperTextScript help = app != null ? app.helpText : null;
        if (help == null)
        {
            return;
        }

        help.active = true;
        help.AddHelpText(
            new KeyValuePair<Sprite, string>(help.LeftMouseButton, "[Select / Pan]"),
            new KeyValuePair<Sprite, string>(help.MiddleMouseButton, "[Pan]"),
            new KeyValuePair<Sprite, string>(help.ArrowButtons, "[Pan]"));
        help.active = false;
    }
}
