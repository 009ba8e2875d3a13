// Stand-in for small Unity services (engine not available here): SystemInfo (a stable id for this machine, OS family,
// fixed capacity figures), QualitySettings, GUIUtility's clipboard, LayerMask with the project's layer names,
// Resources (nothing to load) and ScriptableObject.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }

    public static class SystemInfo
    {
        static string s_DeviceId;

        /// <summary>SHA-1 hex of the machine id (/etc/machine-id, else machine and user name): the same on every run.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceId != null) return s_DeviceId;
                string seed = null;
                foreach (var p in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    try { if (File.Exists(p)) { seed = File.ReadAllText(p).Trim(); break; } } catch (Exception) { }
                }
                if (string.IsNullOrEmpty(seed)) seed = Environment.MachineName + "|" + Environment.UserName;
                using (var sha = SHA1.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(seed));
                    var sb = new StringBuilder();
                    foreach (var b in hash) sb.Append(b.ToString("x2"));
                    s_DeviceId = sb.ToString();
                }
                return s_DeviceId;
            }
        }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return OperatingSystemFamily.Windows;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return OperatingSystemFamily.MacOSX;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return OperatingSystemFamily.Linux;
                return OperatingSystemFamily.Other;
            }
        }

        /// <summary>Largest texture side, as a desktop GPU reports it.</summary>
        public static int maxTextureSize => 16384;

        /// <summary>Video memory in MB (fixed figure).</summary>
        public static int graphicsMemorySize => 4096;

        /// <summary>System memory in MB (fixed figure, so that runs behave the same everywhere).</summary>
        public static int systemMemorySize => 16384;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public class GUIUtility
    {
        static string s_Clipboard = "";

        /// <summary>The clipboard (in memory).</summary>
        public static string systemCopyBuffer
        {
            get => s_Clipboard;
            set => s_Clipboard = value ?? "";
        }
    }

    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
            s_Names[6] = "Mesh";
            s_Names[7] = "ExportOverlay";
        }

        int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_Names.Length; i++)
                if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }
    }

    public static class Resources
    {
        /// <summary>No asset folder here: nothing is found.</summary>
        public static T Load<T>(string path) where T : Object => null;
        public static Object Load(string path) => null;
        public static Object Load(string path, Type systemTypeInstance) => null;
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.Register(so);
            EngineLoop.InitScriptableObject(so);
            return so;
        }
    }
}
