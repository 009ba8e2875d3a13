using UnityEngine;

/// <summary>
/// Input on the reference picture (RawImage) of the canvas.
/// </summary>
public class RawImageInput : MonoBehaviour
{
}
