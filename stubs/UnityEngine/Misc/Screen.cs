// Stand-in for Unity's UnityEngine.Screen and UnityEngine.Resolution (engine not available here): there is no
// window; Screen holds the size and mode last set (SetResolution, fullScreen), starting at 1920x1080 windowed.
// currentResolution is the display's resolution; the host's part may change it with HostSetDisplay.
// EngineHost.Reset goes back to the start values.
using System.Globalization;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} x {1}", width, height);
        }
    }

    public static class Screen
    {
        private static int s_Width = 1920;
        private static int s_Height = 1080;
        private static bool s_FullScreen;
        private static Resolution s_Display = new Resolution { width = 1920, height = 1080 };

        static Screen() { EngineHost.AddResetHook(() => HostSetDisplay(1920, 1080)); }

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        public static bool fullScreen { get { return s_FullScreen; } set { s_FullScreen = value; } }

        // In fullscreen the display runs at the window's size; windowed, it keeps its own.
        public static Resolution currentResolution
        {
            get
            {
                if (s_FullScreen) return new Resolution { width = s_Width, height = s_Height };
                return s_Display;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
            s_FullScreen = fullscreen;
        }

        /// <summary>Host's part: sets the display's resolution and resets the window to fill it, windowed.</summary>
        public static void HostSetDisplay(int width, int height)
        {
            s_Display = new Resolution { width = width, height = height };
            s_Width = width;
            s_Height = height;
            s_FullScreen = false;
        }
    }
}
