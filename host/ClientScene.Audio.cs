using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>Audio controllers (boot scene).</summary>
        private void BuildAudio(Transform _root)
        {

        }
    }
}
