using UnityEngine;

/// <summary>
/// Scene slot referenced by UIServiceHub; no member of it is used.
/// </summary>
public class LineTypeScript : MonoBehaviour
{
}
