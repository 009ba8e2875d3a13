/*
 * Switches a Windows standalone player between borderless fullscreen at the display's resolution
 * and a maximized normal window. It also shows whichever of two buttons leads to the other mode.
 * Awake reads the current mode, and Start waits two frames, then maximizes unless the player is
 * already borderless. The public entry points start one coroutine at a time. Each routine holds
 * isChangingMode for its whole run and updates isBorderlessFullscreen and the buttons only at its
 * end.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FullScreenScript : MonoBehaviour
{
    [Header("Buttons")]
    public GameObject Maximise;
    public GameObject Minimise;

    private bool isBorderlessFullscreen;
    /// <summary>
    /// While this is true, every public entry point returns without acting, so a second click
    /// during a switch is dropped rather than queued.
    /// </summary>
    private bool isChangingMode;

    /// <summary>
    /// nCmdShow values passed to ShowWindow, one to restore the window and one to maximize it.
    /// </summary>
    private const int SW_RESTORE = 9;
    private const int SW_MAXIMIZE = 3;

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    private void Awake()
    {
        isBorderlessFullscreen = Screen.fullScreenMode == FullScreenMode.FullScreenWindow;
        RefreshButtons();
    }

    private IEnumerator Start()
    {
        // Give the app a few frames so it has a stable native Windows handle.
        yield return null;
        yield return null;

        // Already borderless? Just refresh the buttons and do nothing.
        if (isBorderlessFullscreen)
        {
            RefreshButtons();
            yield break;
        }

        // Otherwise, boot into true maximized windowed mode.
        yield return EnterMaximizedWindowRoutine();
    }

    public void SetFullScreenMode()
    {
        if (isChangingMode || isBorderlessFullscreen)
            return;

        StartCoroutine(EnterBorderlessFullscreenRoutine());
    }

    public void ExitFullScreenMode()
    {
        if (isChangingMode || !isBorderlessFullscreen)
            return;

        StartCoroutine(EnterMaximizedWindowRoutine());
    }

    public void ToggleFullScreenMode()
    {
        if (isChangingMode)
            return;

        if (isBorderlessFullscreen)
            StartCoroutine(EnterMaximizedWindowRoutine());
        else
            StartCoroutine(EnterBorderlessFullscreenRoutine());
    }

    private IEnumerator EnterBorderlessFullscreenRoutine()
    {
        isChangingMode = true;

        // Screen.currentResolution is the display's current mode rather than the window size, so
        // the borderless window covers the whole display.
        Resolution nativeResolution = Screen.currentResolution;
        Screen.SetResolution(
            nativeResolution.width,
            nativeResolution.height,
            FullScreenMode.FullScreenWindow,
            nativeResolution.refreshRateRatio
        );

        yield return null;

        isBorderlessFullscreen = true;
        isChangingMode = false;
        RefreshButtons();
    }

    private IEnumerator EnterMaximizedWindowRoutine()
    {
        isChangingMode = true;

        // Let Unity leave borderless fullscreen first.
        Screen.SetResolution(Screen.width, Screen.height, FullScreenMode.Windowed);
        yield return null;

        // The handle is fetched one frame after leaving fullscreen, so Unity has finished the
        // change before the native window is restored and maximized. A zero handle skips the
        // native calls, but the flags and buttons still change.
        IntPtr hWnd = GetWindowHandle();

        if (hWnd != IntPtr.Zero)
        {
            // Restore first, then explicitly maximize.
            ShowWindow(hWnd, SW_RESTORE);
            ShowWindow(hWnd, SW_MAXIMIZE);
            SetForegroundWindow(hWnd);
        }

        yield return null;

        isBorderlessFullscreen = false;
        isChangingMode = false;
        RefreshButtons();
    }

    /// <summary>
    /// Refresh drops the cached process data so MainWindowHandle is read anew; the handle is
    /// IntPtr.Zero when the process has no main window.
    /// </summary>
    private static IntPtr GetWindowHandle()
    {
        Process process = Process.GetCurrentProcess();
        process.Refresh();
        return process.MainWindowHandle;
    }

    private void RefreshButtons()
    {
        if (Maximise != null)
            Maximise.SetActive(!isBorderlessFullscreen);

        if (Minimise != null)
            Minimise.SetActive(isBorderlessFullscreen);
    }
}
