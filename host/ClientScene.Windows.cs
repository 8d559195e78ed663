using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>The creation kit's popups and UI framework pieces (creation kit).</summary>
        private void BuildWindows(Transform _root)
        {
            Wellatec.Core.UI.CreationKitUIHandler handler = Child(_root, "CreationKitUIHandler").AddComponent<Wellatec.Core.UI.CreationKitUIHandler>();
            Set(handler, "m_loadingWindowScheme", Window<Wellatec.Core.UI.ViewModels.LoadingVM>("Loading"));
        }
    }
}
