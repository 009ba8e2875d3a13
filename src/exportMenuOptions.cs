using UnityEngine;

/// <summary>
/// One group of options in the export menu.
/// </summary>
public class exportMenuOptions : MonoBehaviour
{
}
