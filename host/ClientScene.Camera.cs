using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>Cameras and the model viewer (creation kit).</summary>
        private void BuildCamera(Transform _root)
        {

        }
    }
}
