// Stand-in for the LunarConsolePlugin in-app log console: a behaviour whose instance is the one in the scene, if any.
using UnityEngine;

namespace LunarConsolePlugin
{
    public class LunarConsole : MonoBehaviour
    {
        /// <summary>The console in the scene; null unless the host adds one.</summary>
        public static LunarConsole instance { get; private set; }

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
