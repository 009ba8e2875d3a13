/*
 * Rotates this object about the Z axis to face the mouse while a drag is active. Drag and Drop
 * switch tracking on and off, and Update recomputes the angle each frame.
 */
using UnityEngine;

public class RotateSlider : MonoBehaviour
{
    bool isDragging;

    private void Update()
    {
        if(isDragging)
        {
            Vector2 localMousePosition = Input.mousePosition;
            Vector2 direction = Camera.main.ScreenToWorldPoint(new Vector3(localMousePosition.x, localMousePosition.y,
                Mathf.Abs(Camera.main.transform.position.z))) - transform.position;

            // Atan2 measures from the +X axis, so the object's right side points at the cursor; a
            // cursor straight above gives 90 degrees.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

            transform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }

    public void Drag()
    {
        isDragging = true;
    }

    public void Drop()
    {
        isDragging = false;
    }
}
