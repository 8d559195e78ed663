using UnityEngine;
using Wellatec.Core.CameraControls;
using Wellatec.Core.UI;

namespace Host
{
    public partial class ClientScene
    {
        public CreationKitUIController creationKit;
        public CampaignManager campaignManager;
        public SessionManager sessionManager;
        public EncounterManager encounterManager;
        public EncounterDragDrop encounterDragDrop;
        public CameraOrbitController cameraOrbit;

        /// <summary>The creation kit scene (loaded additively after a creation-kit login).</summary>
        private void BuildCreationKit(Transform _root)
        {
            cameraOrbit = Child(_root, "CameraOrbitController").AddComponent<CameraOrbitController>();
            Fill(cameraOrbit);
            creationKit = Child(_root, "CreationKitUIController").AddComponent<CreationKitUIController>();
            Fill(creationKit);
            campaignManager = Child(_root, "CampaignManager").AddComponent<CampaignManager>();
            Fill(campaignManager);
            sessionManager = Child(_root, "SessionManager").AddComponent<SessionManager>();
            Fill(sessionManager);
            encounterManager = Child(_root, "EncounterManager").AddComponent<EncounterManager>();
            Fill(encounterManager);
            encounterDragDrop = Child(_root, "EncounterDragDrop").AddComponent<EncounterDragDrop>();
            Fill(encounterDragDrop);
        }
    }
}
