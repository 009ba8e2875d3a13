// Stand-in for Unity's UnityEngine.Application (engine not available here): data path from the DRAINAGE_DATA_PATH
// environment variable, platform, frame settings, Quit (wantsToQuit handlers first, then EngineLoop.QuitRequested),
// OpenURL (logged) and internet reachability (EngineLoop.InternetReachability).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Folder for saved data: $DRAINAGE_DATA_PATH, else a folder under the user's local application data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DRAINAGE_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DrainagePlan");
                try { Directory.CreateDirectory(path); } catch (Exception) { }
                return path;
            }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        public static NetworkReachability internetReachability => EngineLoop.InternetReachability;

        /// <summary>Handlers that may refuse a quit (return false).</summary>
        public static event Func<bool> wantsToQuit;

        public static event Action quitting;

        public static event LogCallback logMessageReceived;

        /// <summary>Asks to quit: every wantsToQuit handler is asked; if none refuses, quitting is raised and
        /// EngineLoop.QuitRequested is set (the player stops).</summary>
        public static void Quit()
        {
            var handlers = wantsToQuit;
            if (handlers != null)
            {
                bool allow = true;
                foreach (Func<bool> h in handlers.GetInvocationList())
                {
                    try { if (!h()) allow = false; }
                    catch (Exception e) { Debug.LogException(e); }
                }
                if (!allow) return;
            }
            try { quitting?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            EngineLoop.QuitRequested = true;
        }

        /// <summary>No browser here: the URL is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("[Application.OpenURL] " + url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var h = logMessageReceived;
            if (h == null) return;
            try { h(condition, stackTrace, type); } catch (Exception) { }
        }

        internal static void ResetState()
        {
            wantsToQuit = null;
            quitting = null;
            targetFrameRate = -1;
            runInBackground = false;
        }
    }
}
