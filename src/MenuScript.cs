using UnityEngine;

/// <summary>
/// The main menu panel.
/// </summary>
public class MenuScript : MonoBehaviour
{
}
