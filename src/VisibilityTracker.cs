/*
 * Logs the object's name and current call stack whenever it is enabled or disabled, warning on
 * disable.
 */
using System;
using UnityEngine;

public class VisibilityTracker : MonoBehaviour
{
    void OnDisable()
    {
        Debug.LogWarning($"[Tracker] {gameObject.name} got disabled!\nStack:\n{Environment.StackTrace}");
    }

    void OnEnable()
    {
        Debug.Log($"[Tracker] {gameObject.name} got enabled.\nStack:\n{Environment.StackTrace}");
    }
}
