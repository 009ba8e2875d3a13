using UnityEngine;

/// <summary>
/// The transform box shown around a selected shape, text box or picture: the eight scale points
/// and the rotate handle. Its moving and scaling are written by issue #6.
/// </summary>
public class TransformBoxHandler : MonoBehaviour
{
    [Header("Handles")]
    public Transform scalePointsParent;
    public Transform rotatePromptHandle;

    [Header("State")]
    public bool rotating;
}
