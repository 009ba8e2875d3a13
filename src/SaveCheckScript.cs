using System;
using UnityEngine;

/// <summary>
/// Asks whether to save the current drawing before it is replaced or the app quits. The answer
/// is true for save, false for discard and null for cancel.
/// </summary>
public class SaveCheckScript : MonoBehaviour
{
    public void SetSaveChecker(Action<bool?> onChoice)
    {
        throw new System.NotImplementedException("#3");
    }
}
