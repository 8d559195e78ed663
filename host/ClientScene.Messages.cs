using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {

        /// <summary>Notifications and session data (boot scene).</summary>
        private void BuildMessages(Transform _root)
        {

        }
    }
}
