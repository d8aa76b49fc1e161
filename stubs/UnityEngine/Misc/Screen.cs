// Stand-in for UnityEngine.Screen, Resolution, DisplayInfo and FullScreenMode (Unity engine): one 1920x1080 display; settings kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public struct DisplayInfo : IEquatable<DisplayInfo>
    {
        public ulong handle;
        public int width, height;
        public string name;
        public bool Equals(DisplayInfo other) => handle == other.handle && width == other.width && height == other.height && name == other.name;
        public override bool Equals(object obj) => obj is DisplayInfo d && Equals(d);
        public override int GetHashCode() => HashCode.Combine(handle, width, height, name);
    }

    public static class Screen
    {
        const int DisplayWidth = 1920, DisplayHeight = 1080, DisplayRate = 60;
        static int w = DisplayWidth, h = DisplayHeight;
        static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        static Screen() { Host.ResetHooks.Add(() => { w = DisplayWidth; h = DisplayHeight; mode = FullScreenMode.FullScreenWindow; }); }

        public static int width => w;
        public static int height => h;
        public static bool fullScreen
        {
            get => mode != FullScreenMode.Windowed;
            set => mode = value ? (mode == FullScreenMode.Windowed ? FullScreenMode.FullScreenWindow : mode) : FullScreenMode.Windowed;
        }
        public static FullScreenMode fullScreenMode { get => mode; set => mode = value; }

        public static Resolution currentResolution => new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = DisplayRate };
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = DisplayRate },
            new Resolution { width = 1366, height = 768, refreshRate = DisplayRate },
            new Resolution { width = 1600, height = 900, refreshRate = DisplayRate },
            new Resolution { width = 1920, height = 1080, refreshRate = DisplayRate },
        };
        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { handle = 1, width = DisplayWidth, height = DisplayHeight, name = "Display 1" };

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(mainWindowDisplayInfo);
        }

        /// <summary>
        /// Ignores both arguments and moves nothing, whereas Unity moves the main window to that
        /// display and position.
        /// </summary>
        public static AsyncOperation MoveMainWindowTo(in DisplayInfo display, Vector2Int position) => new AsyncOperation();

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            SetResolution(width, height, fullscreen ? (mode == FullScreenMode.Windowed ? FullScreenMode.FullScreenWindow : mode) : FullScreenMode.Windowed, preferredRefreshRate);
        }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
        {
            // Width, height and mode change at once here, whereas in Unity a resolution switch
            // takes effect only when the current frame finishes; the refresh rate argument is
            // ignored.
            w = width;
            h = height;
            mode = fullscreenMode;
        }
    }
}
