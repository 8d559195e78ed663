using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>Asset bundles, required assets and downloads (boot scene).</summary>
        private void BuildAssets(Transform _root)
        {

        }
    }
}
