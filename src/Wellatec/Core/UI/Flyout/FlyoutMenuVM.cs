using System.Collections.Generic;
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.Flyout
{
    [Binding]
    public class FlyoutMenuVM : InstancedViewModel
    {
        #region Members

        /// <summary>
        /// Set only by the end-of-flyout constructor. It makes option presses run their own
        /// callbacks instead of opening deeper columns.
        /// </summary>
        public bool endOfFlyout { get; private set; }
        private FlyoutMenuParentVM m_parent;

        #region Properties

        [Binding]
        public ObservableList<FlyoutMenuOptionVM> options { get => m_options; private set { m_options = value; OnPropertyChanged("options"); } }
        [Binding]
        public string header { get => m_header; private set { m_header = value; OnPropertyChanged("header"); } }

        #endregion
        #region Private

        private ObservableList<FlyoutMenuOptionVM> m_options = new ObservableList<FlyoutMenuOptionVM>();
        private string m_header = string.Empty;

        #endregion
        #endregion

        /// <summary>
        /// Creates a flyout menu/window based off own FlyoutMenuParentVM and appropriate header name and list of names depending off the level of abstraction (or data set).
        /// </summary>
        /// <param name="_parent">The FlyoutMenuParentVM that manages this view model</param>
        /// <param name="_header">The top level name of the window</param>
        /// <param name="_data">The data used to generate each flyout button within the flyout window</param>
        public FlyoutMenuVM(FlyoutMenuParentVM _parent, string _header, List<string> _data)
        {
            this.m_parent = _parent ?? throw new System.ArgumentNullException(nameof(_parent));
            header = _header;

            // Each data string becomes one option with no callback, because presses here open the
            // next column.
            foreach (string option in _data)
            {
                options.Add(new FlyoutMenuOptionVM(option, this));
            }
        }

        /// <summary>
        /// Creates the last level of abstraction (end of the flyout menu) for either an add button to add more interactables, and each interactable with it's own callback in the 
        /// FlyoutMenuParentVM
        /// </summary>
        /// <param name="_parent">The flyout menu parent that will handle each flyout menu</param>
        /// <param name="_dataName">The name of the data to create an interactable to.</param>
        public FlyoutMenuVM(FlyoutMenuParentVM _parent, string _dataName)
        {
            this.m_parent = _parent ?? throw new System.ArgumentNullException(nameof(_parent));
            endOfFlyout = true;

            // Adds one highlight option for each recorded entry equal to this name, so a name
            // added twice appears twice.
            foreach (string dataInteractable in m_parent.exampleInteractableData)
            {
                if (dataInteractable == _dataName)
                {
                    options.Add(new FlyoutMenuOptionVM(_dataName, this, () => m_parent.HighlightInteractable(_dataName), false));
                }
            }
            // The add button always comes last, even when nothing has been recorded yet.
            options.Add(new FlyoutMenuOptionVM(_dataName, this, () => m_parent.AddInteractable(_dataName), true));
        }

        /// <summary>
        /// Callback used for determining the corresponding option triggered from a another option.
        /// </summary>
        /// <param name="_optionPressed"></param>
        public void OnChildOptionPressed(FlyoutMenuOptionVM _optionPressed)
        {
            foreach (FlyoutMenuOptionVM menuOption in options)
            {
                if (menuOption != _optionPressed)
                {
                    menuOption.isSelected = false;
                }
            }
            // Passes the pressed option's name, which becomes the data name when the end-of-flyout
            // column is built.
            m_parent.CreateNewMenu(this, _optionPressed.optionName);
        }
    }
}
