/*
 * Backs a popup that offers either running a default action or creating a new one, and stores a
 * "do not show" choice in PlayerPrefs.
 */
using System;
using Wellatec.Ardent.Networking;
using Firebase.Database;
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.ViewModels
{
	[Binding]
	public class DefaultStatePopupVM : MonoBehaviourViewModel
	{
		[Binding]
		public bool doNotShowPopup
		{
			// Read from PlayerPrefs on every access as 0 or 1, and false when never set.
			// SettingsMenuVM uses the same key, so the two toggles stay in sync.
			get => PlayerPrefs.GetInt(PpDoNotShowPopup, 0) == 1;
			set
			{
				PlayerPrefs.SetInt(PpDoNotShowPopup, value ? 1 : 0);
				OnPropertyChanged(nameof(doNotShowPopup));
			}
		}

		public const string        PpDoNotShowPopup = "PP_DoNotShowDefaultStatePopup";
		private      Action m_defaultPressedAction;

		[Binding]
		public void OnUseDefaultButtonPressed()
		{
			// The null-conditional call means this only closes the window if Setup was never run.
			m_defaultPressedAction?.Invoke();
			interfaceElement.CloseWindow();
		}
		
		[Binding]
		public void OnCreateNewButtonPressed()
		{
			interfaceElement.CloseWindow();
		}

		public void Setup(Action _defaultPressedAction)
		{
			m_defaultPressedAction = _defaultPressedAction ?? throw new ArgumentNullException(nameof(_defaultPressedAction));
		}
	}
}
