using UnityEngine;
using Wellatec.Core.UI;
using Wellatec.Core.UI.ViewModels;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>The creation kit's popups and UI framework pieces (creation kit).</summary>
        private void BuildWindows(Transform _root)
        {
            Set(Child(_root, "CreationKitUIHandler").AddComponent<CreationKitUIHandler>(), "m_loadingWindowScheme", Window<LoadingVM>("Loading"));
        }
    }
}
