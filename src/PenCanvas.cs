using System;
using UnityEngine;

/// <summary>
/// The drawing area: whether the pointer is over it, and the left click on empty canvas that
/// deselects objects.
/// </summary>
public class PenCanvas : MonoBehaviour
{
    public bool ishovering;

    public event Action OnPenCanvasLeftClickEvent;

    public void SetHelpTexts()
    {
        throw new System.NotImplementedException("#3");
    }
}
