using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {
        public CampaignManager campaignManager;
        public SessionManager sessionManager;

        /// <summary>The creation kit's campaign and session editors.</summary>
        private void BuildCampaigns(Transform _root)
        {
            campaignManager = Child(_root, "CampaignManager").AddComponent<CampaignManager>();
            Fill(campaignManager);
            sessionManager = Child(_root, "SessionManager").AddComponent<SessionManager>();
            Fill(sessionManager);
            // Stopgap until the sessions area's build: the session's encounter list sizes to its buttons.
            sessionManager.editSessionScrollRect.content.gameObject.AddComponent<SetContentSize>();
        }
    }
}
