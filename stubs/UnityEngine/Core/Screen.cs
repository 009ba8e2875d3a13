// Stand-in for Unity's UnityEngine.Screen, Resolution, RefreshRate, FullScreenMode and Cursor (engine not available
// here): a 1920x1080 screen at 60 Hz; SetResolution and the cursor settings are stored.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio.value + "Hz";
    }

    public static class Screen
    {
        internal const int DefaultWidth = 1920, DefaultHeight = 1080;

        static int s_Width = DefaultWidth, s_Height = DefaultHeight;
        static FullScreenMode s_Mode = FullScreenMode.FullScreenWindow;

        public static int width => s_Width;
        public static int height => s_Height;
        public static float dpi => 96f;

        /// <summary>
        /// Always 1920x1080 at 60 Hz here, even after SetResolution, unlike Unity, which reports
        /// the new size in full-screen modes.
        /// </summary>
        public static Resolution currentResolution => new Resolution
        {
            width = DefaultWidth,
            height = DefaultHeight,
            refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 },
        };

        public static FullScreenMode fullScreenMode
        {
            get => s_Mode;
            set => s_Mode = value;
        }

        /// <summary>
        /// The new size applies at once here, whereas Unity switches resolution only when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            s_Width = width;
            s_Height = height;
            s_Mode = fullscreenMode;
        }

        /// <summary>
        /// Ignores preferredRefreshRate, which Unity uses to choose the display's refresh rate.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
            => SetResolution(width, height, fullscreenMode);

        internal static void ResetState()
        {
            s_Width = DefaultWidth;
            s_Height = DefaultHeight;
            s_Mode = FullScreenMode.FullScreenWindow;
        }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        /// <summary>The texture last given to SetCursor (null = system arrow).</summary>
        internal static Texture2D currentTexture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => currentTexture = texture;

        internal static void ResetState()
        {
            visible = true;
            currentTexture = null;
        }
    }
}
