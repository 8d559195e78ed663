using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>The creation kit's popups and UI framework pieces (creation kit).</summary>
        private void BuildWindows(Transform _root)
        {

        }
    }
}
