using UnityEngine;

/// <summary>
/// Checks for and installs updates of the app.
/// </summary>
public class UpdateManager : MonoBehaviour
{
}
