using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {
        public EncounterManager encounterManager;
        public EncounterDragDrop encounterDragDrop;

        /// <summary>The creation kit's encounter editor and card assignment.</summary>
        private void BuildEncounters(Transform _root)
        {
            encounterManager = Child(_root, "EncounterManager").AddComponent<EncounterManager>();
            Fill(encounterManager);
            encounterDragDrop = Child(_root, "EncounterDragDrop").AddComponent<EncounterDragDrop>();
            Fill(encounterDragDrop);
        }
    }
}
