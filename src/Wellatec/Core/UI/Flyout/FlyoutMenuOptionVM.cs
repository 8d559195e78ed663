using System;
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.Flyout
{
    /// <summary>
    /// One button in a flyout column. Tapping it either opens the next column or, in the last
    /// column, runs its own callback.
    /// </summary>
    [Binding]
    public class FlyoutMenuOptionVM : InstancedViewModel
    {
        #region Members

        private FlyoutMenuVM m_parentMenu;
        public Action onPressed;

        #region Properties

        /// <summary>
        /// The name of the specific flyout menu option
        /// </summary>
        [Binding]
        public string optionName { get => m_optionName; private set { m_optionName = value; OnPropertyChanged("optionName"); } }

        /// <summary>
        /// Is the option selected (Generally used to update UI)
        /// </summary>
        [Binding]
        public bool isSelected { get => m_isSelected; set { m_isSelected = value; OnPropertyChanged("isSelected"); } }
        /// <summary>
        /// Is the option an add button(used to add more items at that abstraction level=
        /// </summary>
        [Binding]
        public bool isAddButton { get => m_isAddButton; private set { m_isAddButton = value; OnPropertyChanged("isAddButton"); } }

        #endregion

        #region Other
        private string m_optionName = string.Empty;
        private bool m_isSelected;
        private bool m_isAddButton;
        #endregion
        #endregion

        public FlyoutMenuOptionVM(string _optionName, FlyoutMenuVM _parentMenu)
        {
            this.optionName = _optionName;
            this.m_parentMenu = _parentMenu ?? throw new ArgumentNullException(nameof(_parentMenu));
        }

        public FlyoutMenuOptionVM(string _optionName, FlyoutMenuVM _parentMenu, Action _callback, bool _isAddButton)
        {
            this.isAddButton =_isAddButton;
            // Add buttons show "Add " before the name, so the name "Oak" is shown as "Add Oak".
            this.optionName = isAddButton ? "Add " + _optionName : _optionName;
            this.m_parentMenu = _parentMenu ?? throw new ArgumentNullException(nameof(_parentMenu));
            this.onPressed += _callback;
        }

        /// <summary>
        /// The method triggered when a flyout menu has been pressed (Will trigger a callback)
        /// </summary>
        [Binding]
        public virtual void OnButtonPressed()
        {
            // In the last column there is no deeper menu to open, so only the option's own
            // callback runs and the option is not marked selected.
            if (m_parentMenu.endOfFlyout)
            {
                onPressed?.Invoke();
                return;
            }
            // The parent menu deselects the other options and rebuilds the deeper columns before
            // this option is marked selected, so the pressed option stays highlighted.
            m_parentMenu.OnChildOptionPressed(this);
            isSelected = true;
        }
    }
}
