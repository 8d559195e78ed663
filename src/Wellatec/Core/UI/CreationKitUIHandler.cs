/*
 * Gives the rest of the program one static access point for opening the creation kit's windows:
 * settings, store, loading screen, dialogue box and two kinds of popup. Each window has a window
 * scheme assigned in the Inspector and a matching view model field. A public creator method hands
 * that pair to the inherited CreateBaseWindow, along with a layer and an optional target element,
 * and returns the typed view model. Awake must run before any caller uses Instance.
 */
using UnityEngine;
using Wellatec.Core.UI.ViewModels;
using Wellatec.Ardent.CK.ViewModels;
using Wellatec.Ardent.CK.IAP;

namespace Wellatec.Core.UI
{
    public class CreationKitUIHandler : WindowSchemeController
    {
        public static CreationKitUIHandler Instance;

        [SerializeField] private WindowScheme m_defaultStatePopupWindowScheme;
        private DefaultStatePopupVM m_defaultStatePopupVM;

        [SerializeField] private WindowScheme m_storeWindowScheme;
        private StoreVM m_storeVM;

        [SerializeField] private WindowScheme m_settingsMenuWindowScheme;
        private SettingsMenuVM m_settingsMenuVM;

        [SerializeField] private WindowScheme m_loadingWindowScheme;
        private LoadingVM m_loadingVM;

        [SerializeField] private WindowScheme m_dialogueBoxWindowScheme;
        private DialogueBoxVM m_dialogueBoxVM;

        [SerializeField] private WindowScheme m_devErrorPopupWindowScheme;
        private DevErrorPopupVM m_devErrorPopupVM;

        private void Awake()
        {
            // The most recent Awake wins. Any earlier handler component is destroyed, and Instance
            // then points at this one.
            if (Instance != this)
            {
                Destroy(Instance);
            }
            Instance = this;
        }

        /// <summary>
        /// Windows go on the front layer with no target element by default. The other five creators
        /// follow the same pattern, each with its own scheme and view model field.
        /// </summary>
        public DefaultStatePopupVM CreateDefaultStatePopup(InterfaceLayer _layer = InterfaceLayer.e_front, InterfaceElement _targetElement = null)
        {
            return CreateBaseWindow(m_defaultStatePopupVM, m_defaultStatePopupWindowScheme, _layer, _targetElement);
        }

        public StoreVM CreateStoreVM(InterfaceLayer _layer = InterfaceLayer.e_front, InterfaceElement _targetElement = null)
        {
            return CreateBaseWindow(m_storeVM, m_storeWindowScheme, _layer, _targetElement);
        }

        public SettingsMenuVM CreateSettingsMenu(InterfaceLayer _layer = InterfaceLayer.e_front, InterfaceElement _targetElement = null)
        {
            return CreateBaseWindow(m_settingsMenuVM, m_settingsMenuWindowScheme, _layer, _targetElement);
        }

        public LoadingVM CreateLoadingScreen(InterfaceLayer _layer = InterfaceLayer.e_front, InterfaceElement _targetElement = null)
        {
            return CreateBaseWindow(m_loadingVM, m_loadingWindowScheme, _layer, _targetElement);
        }

        public DialogueBoxVM CreateDialogueBox(InterfaceLayer _layer = InterfaceLayer.e_front, InterfaceElement _targetElement = null)
        {
            return CreateBaseWindow(m_dialogueBoxVM, m_dialogueBoxWindowScheme, _layer, _targetElement);
        }

        public DevErrorPopupVM CreateDevErrorPopup(InterfaceLayer _layer = InterfaceLayer.e_front, InterfaceElement _targetElement = null)
        {
            return CreateBaseWindow(m_devErrorPopupVM, m_devErrorPopupWindowScheme, _layer, _targetElement);
        }
    }
}
