using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {
        public EncounterDragDrop encounterDragDrop;

        /// <summary>Assigning cards to the session's encounters (creation kit).</summary>
        private void BuildCards(Transform _root)
        {
            encounterDragDrop = Child(_root, "EncounterDragDrop").AddComponent<EncounterDragDrop>();
            Fill(encounterDragDrop);
        }
    }
}
