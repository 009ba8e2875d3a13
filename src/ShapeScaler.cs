/*
 * Resizes a UI element by dragging on it: each drag event adds the pointer movement since the
 * previous event to the RectTransform's sizeDelta.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShapeScaler : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    private Vector2 originalScale;
    private Vector2 dragStartPosition;
    private RectTransform rectTransform;

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        originalScale = rectTransform.sizeDelta;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        dragStartPosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (rectTransform != null)
        {
            // The delta runs from the last event, because dragStartPosition is reset below; for
            // example, a move of (+5, -3) on a 100 by 40 box gives 105 by 37, and each side stays
            // at least 10.
            Vector2 dragDelta = eventData.position - dragStartPosition;
            Vector2 newSize = rectTransform.sizeDelta + dragDelta;

            // Ensure the image doesn't become too small
            newSize.x = Mathf.Max(10f, newSize.x);
            newSize.y = Mathf.Max(10f, newSize.y);

            rectTransform.sizeDelta = newSize; // Resize the image
            dragStartPosition = eventData.position; // Update the drag start position
        }
    }
}
