// Stand-in for Unity's Application, Screen, Resolution, QualitySettings and Resources (plain display, no assets); see README.md.
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying { get { return true; } }

        // Read by the host: set once Quit was called.
        public static bool QuitRequested { get; set; }

        public static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            QuitRequested = true;
            foreach (GameObject go in Engine.AllGameObjects.ToArray())
            {
                Engine.Broadcast(go, "OnApplicationQuit");
            }
        }

        /// <summary>
        /// Only logs the address, where Unity opens it in the default browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Opened URL: " + url);
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        private static readonly Resolution[] s_Modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 }
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Always these three modes; Unity lists the modes the display supports.
        /// </summary>
        public static Resolution[] resolutions { get { return (Resolution[])s_Modes.Clone(); } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Applies at once; Unity makes the switch when the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        private static int s_Level = 3;

        public static string[] names
        {
            get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; }
        }

        public static int GetQualityLevel()
        {
            return s_Level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            s_Level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }

    public static class Resources
    {
        // No assets in this stand-in: nothing is found.
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }
    }
}
