using UnityEngine;

/// <summary>
/// Scene slot referenced by WorkspaceContext and UIServiceHub; no member of it is used.
/// </summary>
public class ChambersManager : MonoBehaviour
{
}
