using UnityEngine;

namespace Wellatec.Core.UI
{
    /// <summary>
    /// Base for handlers that open their windows from serialized WindowSchemes through the
    /// InterfaceFactory.
    /// </summary>
    public abstract class WindowSchemeController : MonoBehaviour
    {
        /// <summary>
        /// Returns _viewModel while its window is still open; otherwise opens a new window from the
        /// scheme and returns the window's view model of type T.
        /// </summary>
        protected T CreateBaseWindow<T>(T _viewModel, WindowScheme _windowScheme, InterfaceLayer _layer, InterfaceElement _targetElement) where T : MonoBehaviourViewModel
        {
            if (_viewModel != null)
            {
                return _viewModel;
            }

            return InterfaceFactory.Instance.CreateNewInterface(_windowScheme, _layer, _targetElement).gameObject.GetComponentInChildren<T>();
        }
    }
}
