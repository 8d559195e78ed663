using UnityEngine;
using UnityWeld.Binding;

/// <summary>
/// This class is a base that allows the user to get the current Device Orientation, and listen to changes based on that orientation
/// </summary>
public abstract class RotationEnabledViewModel : MonoBehaviourViewModel
{
    #region Properties

    /// <summary>
    /// The action that will be called when the orientation is changed
    /// </summary>
    public System.Action<DeviceOrientation> onOrientationChanged;

    /// <summary>
    /// The current orientation of the device
    /// </summary>
    protected DeviceOrientation currentOrientation = DeviceOrientation.Portrait;

    /// <summary>
    /// Boolean that is set to true if the current device orientation is Portrait
    /// </summary>
    [Binding]
    public bool isPortraitOrientation => currentOrientation == DeviceOrientation.Portrait;

    /// <summary>
    /// Boolean that is set to true if the current device orientation is LandscapeLeft
    /// </summary>
    [Binding]
    public bool isLandscapeLeftOrientation => currentOrientation == DeviceOrientation.LandscapeLeft;

    /// <summary>
    /// Boolean that is set to true if the current device orientation is LandscapeRight
    /// </summary>
    [Binding]
    public bool isLandscapeRightOrientation => currentOrientation == DeviceOrientation.LandscapeRight;

    /// <summary>
    /// Bool that checks if the orientation lock of the viewmodel. This is for turning off orientation changes based on either visibility or editor changes.
    /// </summary>
    protected bool m_orientationLocked = false;

    /// <summary>
    /// Bool parameter to determine if we've synced with another viewmodel
    /// </summary>
    protected bool m_orientationSynced = false;

    #endregion

    #region Public Methods

    /// <summary>
    /// Method to add/subscribe the &quot;ChangeOrientation&quot; method to the _viewModel's onOrientationChanged Event
    /// </summary>
    /// <param name="_viewModel">The RotationEnabledViewModel to subscribe too</param>
    protected void SyncOrientationWithViewModel(RotationEnabledViewModel _viewModel)
    {
        // Subscribing and then applying the source's current value means this view model matches
        // the source right away, without waiting for the next change.
        _viewModel.onOrientationChanged += ChangeOrientation;
        ChangeOrientation(_viewModel.currentOrientation);
        // While this flag is set, FixedUpdate stops polling the device, so only the source view
        // model drives this one.
        m_orientationSynced = true;
    }

    /// <summary>
    /// Method to remove/unsubscribe the &quot;ChangeOrientation&quot; method to the _viewModel's onOrientationChanged Event
    /// </summary>
    /// <param name="_viewModel"></param>
    protected void UnsyncOrientationFromViewModel(RotationEnabledViewModel _viewModel)
    {
        _viewModel.onOrientationChanged -= ChangeOrientation;
        m_orientationSynced = false;
    }

    /// <summary>
    /// Change the state of the current orientation
    /// </summary>
    /// <param name="_newOrientation"></param>
    protected virtual void ChangeOrientation(DeviceOrientation _newOrientation)
    {
        // Unknown falls back to Portrait. Within this class, currentOrientation is therefore only
        // ever Portrait, LandscapeLeft or LandscapeRight, and exactly one bound flag is true.
        if (_newOrientation == DeviceOrientation.Unknown)
        {
            _newOrientation = DeviceOrientation.Portrait;
        }

        // Flat and upside-down readings keep the last accepted orientation and send no
        // notifications, so laying the device down never flips the layout.
        if (_newOrientation == DeviceOrientation.FaceUp ||
            _newOrientation == DeviceOrientation.FaceDown ||
            _newOrientation == DeviceOrientation.PortraitUpsideDown)
        {
            return;
        }

        // All three flags are raised because a single change can switch two of them. Listeners,
        // including synced view models, receive the filtered value, never FaceUp or Unknown.
        currentOrientation = _newOrientation;
        OnPropertyChanged(nameof(isPortraitOrientation));
        OnPropertyChanged(nameof(isLandscapeLeftOrientation));
        OnPropertyChanged(nameof(isLandscapeRightOrientation));
        onOrientationChanged?.Invoke(_newOrientation);
    }

    /// <summary>
    /// Method to turn off/on the orientation change switch
    /// </summary>
    /// <param name="_lockState">Is the orientation system locked off</param>
    public void SetOrientationLock(bool _lockState)
    {
        m_orientationLocked = _lockState;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// This polls the device every physics step. A face-up device keeps differing from
    /// currentOrientation, so SetOrientation runs each step and ChangeOrientation returns early
    /// each time.
    /// </summary>
    protected void FixedUpdate()
    {
        if(Input.deviceOrientation != currentOrientation && !m_orientationSynced)
        {
            SetOrientation(Input.deviceOrientation);
        }
    }

    /// <summary>
    /// Holds the logic of setting the orientation
    /// </summary>
    /// <param name="_newOrientation"></param>
    protected virtual void SetOrientation(DeviceOrientation _newOrientation)
    {
        // The lock only gates device polling. Changes pushed from a synced view model call
        // ChangeOrientation directly and still apply while locked.
        if (m_orientationLocked)
        {
            return;
        }

        ChangeOrientation(_newOrientation);
    }

    #endregion
}
