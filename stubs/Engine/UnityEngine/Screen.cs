// Stand-in for the engine's Screen, SleepTimeout and QualitySettings: plain settings with desktop defaults
// (a 1920x1080 landscape screen), settable by the host and tests.
namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>A setting: screen width in pixels.</summary>
        public static int width { get; set; } = 1920;
        /// <summary>A setting: screen height in pixels.</summary>
        public static int height { get; set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class QualitySettings
    {
        private static int s_level;

        public static int GetQualityLevel() { return s_level; }
        public static void SetQualityLevel(int _index, bool _applyExpensiveChanges) { s_level = _index; }
    }
}
