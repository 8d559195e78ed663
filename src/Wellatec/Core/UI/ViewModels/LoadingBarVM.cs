/*
 * Drives a loading bar in two phases, polled in FixedUpdate. While downloading, it averages the
 * percentages in FirebaseFriends.downloadPercentage and shows the megabytes done out of the summed
 * downloadSize. After ChangeToUnpacking, it averages the progress of AssetBundleHandler's local
 * web requests and shows a percentage. Setup must supply the DownloadManager before the debug text
 * is built while AppManager reports dev.
 */
using Wellatec.Ardent.Networking;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using Sirenix.OdinInspector;
using System;
using System.Text;
using UnityEngine;
using UnityWeld.Binding;

namespace Wellatec.Core.UI.ViewModels
{
	[Binding]
	public class LoadingBarVM : MonoBehaviourViewModel
	{
		public Action<string> onUpdateMainText;
		private DownloadManager m_downloadManager;
		private MemoryHandler m_memoryHandler;

		private bool displayDownload = true;

		private string m_debugText = string.Empty;
		[Binding]
		public string debugText
		{
			get { return m_debugText; }
			set
			{
				m_debugText = value;
				OnPropertyChanged(nameof(debugText));
			}
		}

		private string m_progressText = string.Empty;
		[Binding]
		public string progressText
		{
			get { return m_progressText; }
			set
			{
				m_progressText = value;
				OnPropertyChanged(nameof(progressText));
			}
		}

		private float m_downloadSize = 0.0f;
		private float m_downloadedMB = 0.0f;
		private float m_progressAmount = 0.0f;
		[Binding]
		public float progressAmount
		{
			get { return m_progressAmount; }
			set
			{
				m_progressAmount = value;
				OnPropertyChanged(nameof(progressAmount));
			}
		}

		private string m_memoryText = string.Empty;
		[Binding]
		public string memoryText
		{
			get { return m_memoryText; }
			set
			{
				m_memoryText = value;
				OnPropertyChanged(nameof(memoryText));
			}
		}

		public void Setup(DownloadManager _downloadManager)
		{
			m_downloadManager = _downloadManager ?? throw new ArgumentNullException(nameof(_downloadManager));
		}

		public void ChangeToUnpacking()
		{
			displayDownload = false;
			// Nothing in this class switches back to the download phase; onUpdateMainText
			// subscribers receive the new text.
			onUpdateMainText?.Invoke("Unpacking Files...");
		}

		private void FixedUpdate()
		{
			if (displayDownload)
			{
				UpdateBarDuringDownload();
			}
			else
			{
				UpdateBarDuringUnpack();
			}

			if (m_memoryHandler != null)
			{
				memoryText = $"Available Memory: {m_memoryHandler.AvailableRamMegaBytes()} MB";
			}
		}

		private void UpdateBarDuringDownload()
		{
			// Calculate progress
			float totalDownloadPercentage = 0.0f;
			FirebaseFriends.downloadPercentage.ForEach(download => { totalDownloadPercentage += download; });

			// The per-download percentages are averaged and scaled to 0..1. With an empty list,
			// 0/0 gives NaN, which is shown as the zero placeholder below.
			progressAmount = (totalDownloadPercentage / FirebaseFriends.downloadPercentage.Count) * 0.01f;
			float totalDownloadSize = 0.0f;
			FirebaseFriends.downloadSize.ForEach(size => { totalDownloadSize += size; });
			// Dividing by 1,048,576 (1024 × 1024) converts the summed byte sizes to the megabytes
			// shown.
			m_downloadSize = totalDownloadSize / 1048576;
			// Example: percentages of 50 and 100 average to 75, so a 20 MB total shows
			// 15.00/20.00MB and the bar stands at 0.75.
			m_downloadedMB = m_downloadSize * ((totalDownloadPercentage / FirebaseFriends.downloadPercentage.Count) * 0.01f);

			// With one megabyte or less downloaded, or with no downloads, the bar is forced to
			// zero even if the percentages are above zero.
			if (m_downloadedMB <= 1 || float.IsNaN(m_downloadedMB))
			{
				progressAmount = 0.0f;
				progressText = $"0.00/0.00MB";
			}
			else
			{
				progressText = $"{m_downloadedMB.ToString("F2")}/{m_downloadSize.ToString("F2")}MB";
			}

			GenerateDebugText();
		}

		private void UpdateBarDuringUnpack ()
		{
			// Calculate progress
			float totalDownloadProgress = 0.0f;
			AssetBundleHandler.Instance.localWebRequest.ForEach(request => { totalDownloadProgress += request.progress; });

			// Example: requests at 0.5 and 1.0 average to 0.75, shown as 75%. With no requests,
			// 0/0 is NaN and the bar shows full at 100%.
			float barFillProgress = totalDownloadProgress / AssetBundleHandler.Instance.localWebRequest.Count;
			if ( !float.IsNaN (barFillProgress))
			{
				progressAmount = barFillProgress;
				progressText = $"{(barFillProgress * 100).ToString("F0")}%";
			} else
			{
				progressAmount = 1;
				progressText = $"100%";
			}
		}

		private void GenerateDebugText ()
		{
			// The current asset names are listed one per line, and only when AppManager reports
			// dev.
			if (AppManager.Instance.isDev)
			{
				StringBuilder sBuilder = new StringBuilder();
				foreach (string item in m_downloadManager.currentAssets)
				{
					sBuilder.AppendLine(item);
				}
				debugText = sBuilder.ToString();
			}
		}
	}
}
