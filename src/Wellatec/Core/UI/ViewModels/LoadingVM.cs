/*
 * Runs a loading overlay. Setup shows the given text, picks an opaque or see-through background
 * and optionally starts the loading sound. The DownloadManager overload finds a child
 * LoadingBarVM, links its text updates to this overlay and starts the download display. UpdateText
 * and ChangeBackgroundOpacity reapply Setup with the stored values, and CloseVM unhooks the bar,
 * stops the sound and closes the window.
 */
using Wellatec.Core.Audio;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.ViewModels
{
    [Binding]
    public class LoadingVM : MonoBehaviourViewModel
    {
        public const string defaultStandaloneLoadingText = "Working...";

        private LoadingBarVM m_loadingBarVM;

        private string m_loadingText;
        private bool m_showLoadingText;
        private bool m_useOpaqueBackground;
        private bool m_playLoadingSound = true;
        [Binding]
        public string loadingText
        {
            get { return m_loadingText; }
            private set { m_loadingText = value;
                OnPropertyChanged(nameof(loadingText)); }
        }

        [Binding]
        public bool showLoadingText
        {
            get { return m_showLoadingText; }
            private set
            {
                m_showLoadingText = value;
                OnPropertyChanged(nameof(showLoadingText));
            }
        }

        [Binding]
        public bool useOpaqueBackground
        {
            get { return m_useOpaqueBackground; }
            private set
            {
                m_useOpaqueBackground = value;
                OnPropertyChanged(nameof(useOpaqueBackground));
            }
        }

        private bool m_showLoadingBar = true;
        [Binding]
        public bool showLoadingBar
        { get { return m_showLoadingBar; }
            set { m_showLoadingBar = value;
                OnPropertyChanged(nameof(showLoadingBar)); }
        }

        [Binding]
        public bool isLandscape { get { return Screen.orientation == ScreenOrientation.LandscapeLeft; } }

        public void Setup ( string _loadingText, bool _opaque = false, bool _playLoadingSound = true )
        {
            m_playLoadingSound = _playLoadingSound;
            if (_playLoadingSound)
                UIAudioController.Instance?.PlayUISound(UISounds.e_loading, true);
            loadingText = _loadingText;
            // Null, empty or whitespace-only text hides the text line.
            showLoadingText = !string.IsNullOrWhiteSpace(loadingText);
            useOpaqueBackground = _opaque;
            // The bar shows only after the DownloadManager overload has found a LoadingBarVM;
            // text-only overlays have none.
            showLoadingBar = m_loadingBarVM != null;
        }

		public LoadingBarVM Setup(DownloadManager _downloadManager)
		{
			m_loadingBarVM = GetComponentInChildren<LoadingBarVM>();

			if (m_loadingBarVM == null)
			{
				Debug.LogError($"{nameof(LoadingVM)}: No {nameof(LoadingBarVM)} found on {name}!");
				// Without a bar, the overlay closes at once and the caller receives null.
				CloseVM(false);
				return null;
			}

			// Lets the bar's unpacking step replace this overlay's text through UpdateText.
			m_loadingBarVM.onUpdateMainText += UpdateText;

			m_loadingBarVM.Setup(_downloadManager);
			Setup("Downloading Files...", true, true);

			return m_loadingBarVM;
		}

		public void UpdateText(string _newtext)
        {
            Setup(_newtext, useOpaqueBackground, m_playLoadingSound);
        }

        public void ChangeBackgroundOpacity ( bool _opaque )
        {
            Setup ( loadingText, _opaque, m_playLoadingSound );
        }

		public void CloseVM(bool _closeAfterDelay = false)
		{
			if (m_loadingBarVM != null)
			{ 
				m_loadingBarVM.onUpdateMainText -= UpdateText;
			}

			UIAudioController.Instance.StopLoadingSound();
			interfaceElement.CloseWindow(_closeAfterDelay, 100);
		}
	}
}
