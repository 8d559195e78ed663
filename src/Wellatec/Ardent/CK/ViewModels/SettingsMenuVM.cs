/*
 * Backs the settings menu: a toggle for the default-state popup, cache clearing, sign-out and
 * quit. The sign-out button shows only when Setup is told a user has logged in.
 */
using Wellatec.Ardent.Utils;
using Evleren.Ardent.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.ViewModels
{
	[Binding]
	public class SettingsMenuVM : MonoBehaviourViewModel
	{
		[Binding]
		public bool doNotShowDefaultEncounterPopup
		{
			// Shares the PlayerPrefs key of DefaultStatePopupVM, so changing it here changes what
			// that popup's toggle reads.
			get => PlayerPrefs.GetInt(DefaultStatePopupVM.PpDoNotShowPopup, 0) == 1;
			set
			{
				PlayerPrefs.SetInt(DefaultStatePopupVM.PpDoNotShowPopup, value ? 1 : 0);
				OnPropertyChanged(nameof(doNotShowDefaultEncounterPopup));
			}
		}

		private bool m_signOutButtonVisible = false;

		[Binding]
		public bool signOutButtonVisible
		{
			get => m_signOutButtonVisible;
			set
			{
				m_signOutButtonVisible = value;
				OnPropertyChanged(nameof(signOutButtonVisible));
			}
		}

		[Binding]
		public void OnCloseButtonPressed()
		{
			interfaceElement.CloseWindow();
		}

		[Binding]
		public void OnClearCacheButtonPressed()
		{
			CacheUtils.ClearEntireCache();
			InterfaceFactory.Instance.CreateDialogueBox().Setup("Cache Cleared", "Ardent Roleplay cache has been cleared successfully.", null, "");
		}

		[Binding]
		public void OnSignOutButtonPressed()
		{
			// Clears the remembered user id first. It then unloads the scene at build index 1 and
			// loads build index 2 additively on top of the scenes that remain.
			PlayerPrefs.DeleteKey("codeLoginRememberedUserId");
			SceneManager.UnloadSceneAsync(1);
			SceneManager.LoadScene(2, LoadSceneMode.Additive);
			interfaceElement.CloseWindow();
		}

		[Binding]
		public void OnQuitButtonPressed()
		{
			Application.Quit();
		}

		public void Setup(bool _userHasLoggedIn = false)
		{
			signOutButtonVisible = _userHasLoggedIn;
		}
	}
}
