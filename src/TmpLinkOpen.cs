/*
 * Opens the given string with Application.OpenURL unless it is null or empty.
 */
using UnityEngine;

public class TmpLinkOpen : MonoBehaviour
{
    public void OpenLinkByParam(string param)
    {
        if (!string.IsNullOrEmpty(param))
        {
            Application.OpenURL(param);
        }
    }
}
