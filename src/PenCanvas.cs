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
    public bool ishovering;

    public event Action OnPenCanvasLeftClickEvent;

    private UIServiceHub app;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ishovering = true;
        SetHelpTexts();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ishovering = false;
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
