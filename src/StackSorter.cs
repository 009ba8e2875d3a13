/*
 * Sets Target's height to the summed heights of ContentParent's active direct children plus
 * buffer, with width zero; children 40 and 60 high with buffer 10 give 110.
 */
using UnityEngine;

public class StackSorter : MonoBehaviour
{
    [Header("Target")]
    public Transform Target;
    public Transform ContentParent;

    public void SortStack(float buffer)
    {
        if (Target != null && ContentParent != null)
        {
            float ContentHeight = 0;
            foreach (Transform Child in ContentParent.transform)
            {
                if (Child.gameObject.activeSelf)
                {
                    ContentHeight += Child.GetComponent<RectTransform>().sizeDelta.y;
                }

            }
            Vector3 NewContentSize = new Vector3(0, ContentHeight + buffer, 0);
            Target.GetComponent<RectTransform>().sizeDelta = NewContentSize;
        }
    }
}
