using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {
        public EncounterManager encounterManager;

        /// <summary>The creation kit's encounter editor.</summary>
        private void BuildEncounters(Transform _root)
        {
            encounterManager = Child(_root, "EncounterManager").AddComponent<EncounterManager>();
            BuildAmbiencePreview(encounterManager);
            Fill(encounterManager);
        }
    }
}
