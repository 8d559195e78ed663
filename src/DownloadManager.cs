using System.Collections.Generic;
using System.Threading;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using UnityEngine;
using Wellatec.Core.UI;
using Wellatec.Core.UI.ViewModels;

/// <summary>
/// Shows the loading bar while asset bundles download and unpack. It sits beside the AppManager and registers itself
/// as AppManager.downloadManager.
/// </summary>
public class DownloadManager : MonoBehaviour
{
    [SerializeField] private WindowScheme m_loadingWindowScheme;

    private LoadingVM m_loadingVM;
    private LoadingBarVM m_loadingBarVM;
    private Thread m_mainThread;
    private readonly List<string> m_currentAssets = new List<string>();

    /// <summary>
    /// The assets of the download shown in the bar.
    /// </summary>
    public IEnumerable<string> currentAssets { get { return m_currentAssets; } }

    private void Awake()
    {
        m_mainThread = Thread.CurrentThread;
    }

    private void Start()
    {
        AppManager.Instance.downloadManager = this;
    }

    public void BeginDownloadProcess(string _asset)
    {
        BeginDownloadProcess(new List<string> { _asset });
    }

    /// <summary>
    /// Shows the loading bar for the assets; when it is already shown, the assets join the ones in it.
    /// </summary>
    public void BeginDownloadProcess(List<string> _assets)
    {
        foreach (string asset in _assets)
        {
            if (!m_currentAssets.Contains(asset)) m_currentAssets.Add(asset);
        }

        ShowLoadingBar();
    }

    /// <summary>
    /// Switches the bar to unpacking; with _showIfHidden a hidden bar is shown first.
    /// </summary>
    public void BeginUnpackLoadingBar(bool _showIfHidden)
    {
        if (m_loadingBarVM == null && _showIfHidden) ShowLoadingBar();

        if (m_loadingBarVM != null) m_loadingBarVM.ChangeToUnpacking();
    }

    /// <summary>
    /// Closes the loading bar. Download failures report from worker threads, so those calls are passed to the main thread.
    /// </summary>
    public void HideDownloadBar()
    {
        if (Thread.CurrentThread != m_mainThread)
        {
            Dispatcher.RunOnMainThread(HideDownloadBar);
            return;
        }

        m_currentAssets.Clear();

        if (m_loadingVM != null) m_loadingVM.CloseVM();

        m_loadingVM = null;
        m_loadingBarVM = null;
    }

    private void ShowLoadingBar()
    {
        if (m_loadingVM != null) return;

        // A new bar counts only the downloads from now on.
        FirebaseFriends.ClearDownloadProgress();

        m_loadingVM = InterfaceFactory.Instance.CreateNewInterface(m_loadingWindowScheme, InterfaceLayer.e_front, null).gameObject.GetComponentInChildren<LoadingVM>();
        m_loadingBarVM = m_loadingVM.Setup(this);

        // Without a bar the window has already closed itself.
        if (m_loadingBarVM == null) m_loadingVM = null;
    }
}
