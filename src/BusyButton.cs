using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that is switched off while the work it started is running.
/// </summary>
public class BusyButton : MonoBehaviour
{
    private bool isBusy;

    public void SetBusy(bool busy)
    {
        isBusy = busy;

        Button button = GetComponent<Button>();
        if (button != null)
        {
            button.interactable = !busy;
        }
    }
}
