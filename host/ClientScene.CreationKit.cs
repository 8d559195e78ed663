/*
 * Builds the creation kit scene in a fixed order. The orbit controller is created, given its rig,
 * then filled. The UI controller is created and filled before the editor builders, which wire to
 * creationKit and set its fields.
 */
using UnityEngine;
using Wellatec.Core.CameraControls;

namespace Host
{
    public partial class ClientScene
    {
        public CreationKitUIController creationKit;
        public CameraOrbitController cameraOrbit;

        /// <summary>The creation kit scene (loaded additively after a creation-kit login).</summary>
        private void BuildCreationKit(Transform _root)
        {
            cameraOrbit = Child(_root, "CameraOrbitController").AddComponent<CameraOrbitController>();
            BuildCameraOrbit(_root);
            Fill(cameraOrbit);
            creationKit = Child(_root, "CreationKitUIController").AddComponent<CreationKitUIController>();
            Fill(creationKit);
            BuildCampaigns(_root);
            BuildEncounters(_root);
            BuildCards(_root);
            BuildWindows(_root);
            BuildCamera(_root);
            BuildStore(_root);
            BuildDeveloperPanel(_root);
        }
    }
}
