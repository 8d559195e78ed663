using UnityEngine;

namespace Wellatec.Core.UI
{
    /// <summary>
    /// What a window is made from: the window prefab, whose root carries an InterfaceElement and the
    /// window's view model, and the name the open window is listed under.
    /// </summary>
    [CreateAssetMenu(fileName = "Window Scheme", menuName = "Create Window Scheme")]
    public class WindowScheme : ScriptableObject
    {
        public GameObject windowPrefab;
        public string windowName;
    }
}
