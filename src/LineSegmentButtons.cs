/*
 * Keeps one invisible UI button over each segment between consecutive points of a
 * LineDrawController, tinting it on hover and press and logging clicks. Update compares the button
 * count with the number of segments (points minus one) and, on a mismatch, destroys every button
 * and rebuilds the whole set. Each button is centred on its segment, rotated to its direction and
 * sized to its length and the line's width. Buttons are children of a "Buttons" object created in
 * Start, and callbacks find their button by segment index in segmentButtons.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

public class LineSegmentButtons : MonoBehaviour
{
    public LineDrawController lineDrawController; 
    public Color normalColor = new Color(1f, 1f, 1f, 0f);
    public Color hoverColor = new Color(0.8f, 0.8f, 0.8f, 0.5f);
    public Color clickColor = new Color(0.6f, 0.6f, 0.6f, 0.7f); 

    private List<GameObject> segmentButtons = new List<GameObject>(); 
    private Transform buttonsParent; 

    void Start()
    {
        GameObject parentObj = new GameObject("Buttons");
        buttonsParent = parentObj.transform;
        buttonsParent.SetParent(transform);

    }
    void Update()
    {


        // Only recreate buttons if the count doesn't match
        if (segmentButtons.Count != lineDrawController.Points.Count - 1)
        {
            // Destroy old buttons
            foreach (var btn in segmentButtons)
            {
                Destroy(btn);
            }
            segmentButtons.Clear();

            // Create new ones only when needed
            CreateButtonsForLineSegments();
        }

    }

    public void CreateButtonsForLineSegments()
    {
        for (int i = 0; i < lineDrawController.Points.Count - 1; i++)
        {
            Vector3 start = lineDrawController.Points[i].transform.position;
            Vector3 end = lineDrawController.Points[i + 1].transform.position;

            Vector3 segment = end - start;
            float length = segment.magnitude;
            // Example: start (0,0), end (3,4) gives length 5, midpoint (1.5,2) and angle
            // atan2(4,3) ≈ 53.13°.
            Vector3 midpoint = start + segment / 2;

            float angle = Mathf.Atan2(segment.y, segment.x) * Mathf.Rad2Deg;

            GameObject buttonObj = new GameObject("SegmentButton_" + i);
            buttonObj.transform.position = midpoint;
            buttonObj.transform.rotation = Quaternion.Euler(0, 0, angle);
           
            buttonObj.transform.SetParent(buttonsParent); 

            Button button = buttonObj.AddComponent<Button>();

            // Copied into a local so each lambda keeps its own segment number instead of the loop
            // variable's final value.
            int segmentIndex = i; 
            button.onClick.AddListener(() => {
                ButtonClicked(segmentIndex);
            });

            Image image = buttonObj.AddComponent<Image>();
            image.color = normalColor; 

            RectTransform rectTransform = buttonObj.GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(length, lineDrawController.lr.startWidth);
            

            EventTrigger trigger = buttonObj.AddComponent<EventTrigger>();
            AddEventTrigger(entry => entry.eventID == EventTriggerType.PointerEnter, trigger, () => { SetButtonColor(segmentIndex, hoverColor); });
            AddEventTrigger(entry => entry.eventID == EventTriggerType.PointerExit, trigger, () => { SetButtonColor(segmentIndex, normalColor); });
            AddEventTrigger(entry => entry.eventID == EventTriggerType.PointerDown, trigger, () => { SetButtonColor(segmentIndex, clickColor); });

            segmentButtons.Add(buttonObj);
        }
    }

    private void SetButtonColor(int segmentIndex, Color color)
    {
        segmentButtons[segmentIndex].GetComponent<Image>().color = color;
    }

    void ButtonClicked(int segmentIndex)
    {
        Debug.Log("Button Clicked on Line Segment " + segmentIndex);
    }

    /// <summary>
    /// Picks the trigger type by testing the condition against a probe entry for each
    /// EventTriggerType value in enum order. The first match is used, and if none matches the entry
    /// stays on PointerEnter.
    /// </summary>
    void AddEventTrigger(System.Func<EventTrigger.Entry, bool> condition, EventTrigger trigger, UnityEngine.Events.UnityAction callback)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.callback.AddListener((eventData) => { callback(); });
        entry.eventID = EventTriggerType.PointerEnter; 
        foreach (EventTriggerType type in System.Enum.GetValues(typeof(EventTriggerType)))
        {
            EventTrigger.Entry probe = new EventTrigger.Entry { eventID = type };
            if (condition(probe))
            {
                entry.eventID = type;
                break;
            }
        }
        trigger.triggers.Add(entry);
    }
}
