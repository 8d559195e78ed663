/*
 * Drives a dialogue box with a header, body text and up to two buttons, each of which runs its
 * stored action before closing the window. Setup configures a one-button dialogue and clears the
 * second option and the error look. SetupWithSecondOption and SetupAsErrorPopup call it and then
 * restore what it clears. Values that are not given keep what the box last held: an empty button
 * text leaves the previous label, and secondOptionIsNegative survives a later plain Setup.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Evleren.Core;
using Wellatec.Core.Audio;

using UnityWeld.Binding;
using Sirenix.OdinInspector;

namespace Wellatec.Core.UI.ViewModels
{
	[Binding]
	public class DialogueBoxVM : MonoBehaviourViewModel
	{
		private Action m_onConfirmAction;
		private Action m_onConfirmSecondAction;

		private bool m_isErrorPopup = false;
        [Binding]
		public bool isErrorPopup
		{
			get { return m_isErrorPopup; }
			set
			{
				m_isErrorPopup = value;
				OnPropertyChanged(nameof(isErrorPopup));
			}
		}

		private string m_headerText = string.Empty;
		[Binding]
		public string headerText
		{
			get { return m_headerText; }
			set
			{
				m_headerText = value;
				OnPropertyChanged(nameof(headerText));
			}
		}

		private string m_bodyText = string.Empty;
        [Binding]
		public string bodyText
		{
			get { return m_bodyText; }
			set
			{
				m_bodyText = value;
				OnPropertyChanged(nameof(bodyText));
			}
		}

		/// <summary>
		/// Default label, replaced only when a setup passes a non-empty text. A null text does not
		/// equal the empty string, so it replaces the label with null.
		/// </summary>
		private string m_confirmButtonText = "Okay";
        [Binding]
		public string confirmButtonText
		{
			get { return m_confirmButtonText; }
			set
			{
				m_confirmButtonText = value;
				OnPropertyChanged(nameof(confirmButtonText));
			}
		}

		private string m_confirmSecondButtonText = "Okay";
		[Binding]
		public string confirmSecondButtonText
		{
			get { return m_confirmSecondButtonText; }
			set
			{
				m_confirmSecondButtonText = value;
				OnPropertyChanged(nameof(confirmSecondButtonText));
			}
		}

		private bool m_backButtonVisible = false;
        [Binding]
		public bool backButtonVisible
        {
			get { return m_backButtonVisible; }
			// The setter is private, so only the setup methods decide which buttons appear.
			private set
            {
				m_backButtonVisible = value;
				OnPropertyChanged(nameof(backButtonVisible));
            }
        }

		private bool m_showSecondOption = false;
        [Binding]
		public bool showSecondOption
        {
			get { return m_showSecondOption; }
			private set
            {
				m_showSecondOption = value;
				OnPropertyChanged(nameof(showSecondOption));
            }
        }

		private bool m_secondOptionIsNegative = false;
        [Binding]
		public bool secondOptionIsNegative
        {
			get { return m_secondOptionIsNegative; }
			private set
            {
				m_secondOptionIsNegative = value;
				OnPropertyChanged(nameof(secondOptionIsNegative));
            }
        }

		[Binding]
		public void OnConfirmButtonPressed()
		{
			m_onConfirmAction?.Invoke();
			OnCloseButtonPressed();
		}

		[Binding]
		public void OnSecondButtonPressed()
		{
			// With no second action, as after a plain Setup, this button only closes the window.
			m_onConfirmSecondAction?.Invoke();
			OnCloseButtonPressed();
		}

		[Binding]
		public void OnCloseButtonPressed()
		{
			interfaceElement.CloseWindow();
		}

		/// <summary>
		/// A null _onConfirmAction is allowed; pressing confirm then only closes the window.
		/// </summary>
		public void Setup ( string _headerText, string _bodyText, Action _onConfirmAction = null, string _confirmButtonText = "" )
        {
			headerText = _headerText;
			bodyText = _bodyText;
			m_onConfirmAction = _onConfirmAction;

			if (_confirmButtonText != string.Empty)
				confirmButtonText = _confirmButtonText;
			Debug.Log ( $"{nameof ( DialogueBoxVM )}: Header - {_headerText} | Body - {_bodyText} | isErrorPopup - {isErrorPopup}" );
			// The back button shows only when a confirm action is given; SetupWithSecondOption
			// overrides this with its own flag.
			backButtonVisible = m_onConfirmAction != null;
			// A plain dialogue has no second option and no error look; the other setups set theirs
			// again after this call.
			m_onConfirmSecondAction = null;
			// The value is checked first so the change notification fires only when it actually
			// changes.
			if (showSecondOption)
				showSecondOption = false;
			if (isErrorPopup)
				isErrorPopup = false;
        }

		/// <summary>
		/// Values are applied before calling Setup. The second action, showSecondOption and
		/// backButtonVisible are set afterwards because Setup would otherwise overwrite them.
		/// </summary>
		public void SetupWithSecondOption (
			string _headerText, string _bodyText,
			Action _onConfirmAction = null, string _confirmButtonText = "",
			Action _onConfirmSecondAction = null, string _secondButtonText = "",
			bool _secondOptionIsNegative = false, bool _showBackButton = true)
        {
			if (_secondButtonText != string.Empty)
				confirmSecondButtonText = _secondButtonText;

			secondOptionIsNegative = _secondOptionIsNegative;
			Setup(_headerText, _bodyText, _onConfirmAction, _confirmButtonText);
			m_onConfirmSecondAction = _onConfirmSecondAction;
			// Example: giving only texts and actions yields two buttons with the back button
			// shown, since _showBackButton defaults to true even when no confirm action is given.
			showSecondOption = true;
			backButtonVisible = _showBackButton;
        }

		public void SetupAsErrorPopup ( string _headerText, string _bodyText, Action _onConfirmAction = null, string _confirmButtonText = "" )
        {
			// Set before Setup so the log line in Setup reports the error state, and again after it,
			// as Setup clears it for a plain dialogue.
			isErrorPopup = true;
			Setup(_headerText, _bodyText, _onConfirmAction, _confirmButtonText);
			isErrorPopup = true;
        }
	}
}
