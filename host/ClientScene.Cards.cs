using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public partial class ClientScene
    {
        public EncounterDragDrop encounterDragDrop;

        /// <summary>Assigning cards to the session's encounters (creation kit).</summary>
        private void BuildCards(Transform _root)
        {
            encounterDragDrop = Child(_root, "EncounterDragDrop").AddComponent<EncounterDragDrop>();
            // The session's cards, the card packs and the pack's cards: scroll lists whose content sizes to its buttons.
            encounterDragDrop.gridList = CardList(encounterDragDrop.transform, "AssignedCards");
            encounterDragDrop.dataSetList = CardList(encounterDragDrop.transform, "CardPacks");
            encounterDragDrop.imageTargetList = CardList(encounterDragDrop.transform, "PackCards");
            // A pack button with its label; a session card with its picture, name and remove button; a card to pick.
            encounterDragDrop.buttonPrefab = Prefab("CardPackButton", typeof(Image), typeof(Button));
            Child(encounterDragDrop.buttonPrefab.transform, "Text", true).AddComponent<Text>();
            encounterDragDrop.imageTargetPrefab = Prefab("AssignedCard", typeof(Image));
            Child(encounterDragDrop.imageTargetPrefab.transform, "Name", true).AddComponent<Text>();
            Child(encounterDragDrop.imageTargetPrefab.transform, "Remove", true).AddComponent<Button>();
            encounterDragDrop.imageTargetDisplay = Prefab("CardDisplay", typeof(Image), typeof(Button));
            Fill(encounterDragDrop);
            // The Available Cards menu's cancel: the session's lists rebuilt, then back to the session editor.
            MenuButton(Get<GameObject>(creationKit, "m_availableCardsMenu").transform, "CancelCardAssign", () =>
            {
                encounterDragDrop.CancelMarkerAssign();
                creationKit.ChangeMenu("Edit Session");
            });
        }

        /// <summary>A ScrollRect whose content lays out its children and sizes itself to them.</summary>
        private ScrollRect CardList(Transform _parent, string _name)
        {
            ScrollRect list = Child(_parent, _name, true).AddComponent<ScrollRect>();
            list.content = Child(list.transform, "Content", true).GetComponent<RectTransform>();
            list.content.gameObject.AddComponent<VerticalLayoutGroup>();
            list.content.gameObject.AddComponent<SetContentSize>();
            return list;
        }
    }
}
