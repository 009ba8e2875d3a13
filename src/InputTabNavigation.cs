/*
 * Moves keyboard focus between TMP input fields on Tab, going backward when either Shift key is
 * held and wrapping around at both ends. Each press rebuilds the list of usable fields and then
 * locates the currently selected one in it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputTabNavigation : MonoBehaviour
{
    public TMP_InputField[] inputFields; // Assign all input fields in Inspector

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            bool shiftTab = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
            if (currentSelected == null) return;

            // Filter out inactive or null fields
            List<TMP_InputField> activeFields = new List<TMP_InputField>();
            foreach (var field in inputFields)
            {
                // activeSelf reads only the field's own flag, so a field under an inactive parent
                // still counts.
                if (field != null && field.gameObject.activeSelf)
                    activeFields.Add(field);
            }

            int currentIndex = activeFields.FindIndex(f => f.gameObject == currentSelected);

            if (currentIndex == -1) return; // Current not in list, skip

            // Adding Count before the modulo keeps the backward step non-negative: with 4 fields
            // and index 0, (0-1+4)%4 = 3, the last field.
            int nextIndex = shiftTab ?
                (currentIndex - 1 + activeFields.Count) % activeFields.Count :
                (currentIndex + 1) % activeFields.Count;

            TMP_InputField nextField = activeFields[nextIndex];
            nextField.ActivateInputField();
            nextField.Select();
            EventSystem.current.SetSelectedGameObject(nextField.gameObject);
        }
    }
}
