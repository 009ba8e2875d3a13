/*
 * Forwards pointer down, drag and up on a handle to a LegendScript as the begin, update and end of
 * a manual resize; each event is ignored while no legend is found.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LegendResizeHandle : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    [SerializeField] private LegendScript legend;

    /// <summary>
    /// An unassigned legend falls back to the nearest LegendScript on this object or its parents.
    /// </summary>
    private void Awake()
    {
        if (legend == null)
            legend = GetComponentInParent<LegendScript>();
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        if (legend == null)
        {
            return;
        }
        legend.BeginManualResize(eventData);
    }
    public void OnDrag(PointerEventData eventData)
    {
        if (legend == null)
        {
            return;
        }
        legend.UpdateManualResize(eventData);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        if (legend == null)
        {
            return;
        }
        legend.EndManualResize();
    }
}
