using UnityEngine;

/// <summary>
/// The end user licence agreement, on the AppManager object. After sign-in it is shown until the user accepts it;
/// acceptance is recorded on this device in PlayerPrefs ("EULAAccepted") and only by the Accept button. Declining
/// quits the app.
/// </summary>
public class EULAHandler : MonoBehaviour
{
    private const string EULAAcceptedKey = "EULAAccepted";
    private const string EULATitle = "End User Licence Agreement";

    [SerializeField, TextArea] private string m_eulaText = string.Empty;

    /// <summary>
    /// Asks for acceptance when this device has no record of it.
    /// </summary>
    public void InitEULA()
    {
        if (PlayerPrefs.GetInt(EULAAcceptedKey, 0) != 1)
        {
            ShowEULAMobile(false);
        }
    }

    /// <summary>
    /// Shows the agreement: only to read it with _readOnly, otherwise to accept or decline it.
    /// </summary>
    public void ShowEULAMobile(bool _readOnly)
    {
        if (_readOnly)
        {
            InterfaceFactory.Instance.CreateDialogueBox().Setup(EULATitle, m_eulaText);
            return;
        }

        InterfaceFactory.Instance.CreateDialogueBox().SetupWithSecondOption(
            EULATitle, m_eulaText,
            () => PlayerPrefs.SetInt(EULAAcceptedKey, 1), "Accept",
            () => Application.Quit(), "Decline",
            true, false);
    }
}
