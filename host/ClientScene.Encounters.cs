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
            // Stopgap until the encounters area's build: the session's encounter buttons carry a label.
            Set(encounterManager, "m_sessionEncounterButton", Prefab("SessionEncounterButton", typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Image)));
            Child(prefabs.transform.Find("SessionEncounterButton"), "Text", true).AddComponent<UnityEngine.UI.Text>();
            BuildAmbiencePreview(encounterManager);
            Fill(encounterManager);
        }
    }
}
