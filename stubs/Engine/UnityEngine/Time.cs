// Stand-in for the engine's Time: advanced by the stand-in frame loop (StandIn.EngineLoop).
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static int frameCount { get; internal set; }
        internal static float levelLoadTime;
    }
}
