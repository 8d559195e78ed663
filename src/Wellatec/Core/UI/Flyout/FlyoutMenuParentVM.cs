using System;
using System.Collections.Generic;
using UnityEngine;
using UnityWeld;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.Flyout
{
    [Binding]
    public class FlyoutMenuParentVM : MonoBehaviourViewModel
    {
        #region Members

        /// <summary>
        /// Names added through the end-of-flyout add button. The last column lists one highlight
        /// option for each matching entry.
        /// </summary>
        public List<string> exampleInteractableData { get; private set; } = new List<string>();

        public Example.ExampleFlyoutMenuHandler handler { get; private set; }

        #region Properties

        [Binding]
        public ObservableList<FlyoutMenuVM> flyoutMenus { get => m_flyoutMenus; set { m_flyoutMenus = value; OnPropertyChanged("flyoutMenus"); } }

        #endregion

        #region Other
        private ObservableList<FlyoutMenuVM> m_flyoutMenus = new ObservableList<FlyoutMenuVM>();
        #endregion
        #endregion

        /// <summary>
        /// Builds the first column when the object awakes, so the flyout always starts with the
        /// top-level menu.
        /// </summary>
        protected override void OnUnityAwake()
        {
            handler = new Example.ExampleFlyoutMenuHandler();
            CreateNewMenu(null);
        }

        /// <summary>
        /// Creates a new flyout menu below another flyout menu based off the parent menu and the triggered interactable name if the view model will be a last level abstraction(End of the flyout menu)
        /// </summary>
        /// <param name="_menuTriggeredFrom">The menu in which a flyout interaction was triggered</param>
        /// <param name="_interactableToCreate">The name of the interactable to create(Used for syncing the name of the interactable of an created flyout interaction)</param>
        public void CreateNewMenu(FlyoutMenuVM _menuTriggeredFrom, string _interactableToCreate = "")
        {
            if (_menuTriggeredFrom != null)
            {
                // Deletes every column after the one that was pressed, from the end back. Example:
                // with 4 columns, a press in column 1 leaves 2, and a "Trees" column is added
                // next.
                int indexOfMenu = flyoutMenus.IndexOf(_menuTriggeredFrom);

                //Remove the corresponding flyout menu if the a higher level flyout has been interacted with.
                for (int i = flyoutMenus.Count - 1; i > indexOfMenu; i--)
                {
                    flyoutMenus.RemoveAt(i);
                }
            }

            CreateExampleMenus(_interactableToCreate);
        }

        /// <summary>
        /// [Example]Creates a view model for each flyout menu based.
        /// </summary>
        /// <param name="_interactableToCreate"></param>
        private void CreateExampleMenus(string _interactableToCreate)
        {
            // The depth of the new column is taken from the current column count. Once 4 columns
            // exist, nothing more is added.
            switch (flyoutMenus.Count)
            {
                case 0:
                    flyoutMenus.Add(new FlyoutMenuVM(this, "Interactables", handler.topLevel));
                    break;
                case 1:
                    flyoutMenus.Add(new FlyoutMenuVM(this, "Environment", handler.secondLevel));
                    break;

                case 2:
                    flyoutMenus.Add(new FlyoutMenuVM(this, "Trees", handler.thirdLevel));
                    break;

                case 3:
                    // The fourth column is the end of the flyout, built from the name of the
                    // option pressed in the third column.
                    flyoutMenus.Add(new FlyoutMenuVM(this, _interactableToCreate));
                    break;

                default:
                    break;
            }
        }

        public void AddInteractable(string _dataName)
        {
            exampleInteractableData.Add(_dataName);
            // Count - 2 is the column above the last one. Rebuilding from there replaces the last
            // column, so it lists the newly added entry. This needs at least two columns.
            CreateNewMenu(flyoutMenus[flyoutMenus.Count - 2], _dataName);
        }

        public void HighlightInteractable(string _dataName)
        {
            Debug.Log("FlyoutMenuParentVM: I don't actually do anything, but I was called with \"" + _dataName + "\" anyway!");
        }
    }
}
