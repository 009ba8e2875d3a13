/*
 * Gives callers a parameterless method that destroys this whole GameObject.
 */
using UnityEngine;

public class arrowSelect : MonoBehaviour
{
    private ArrowLineRenderer arrowLineRenderer;

    public void Destroy()
    {
        Destroy(gameObject);
    }

}
