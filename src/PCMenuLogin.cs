/*
 * Handles keyboard flow and the remember-email option on the desktop login form. Awake restores
 * the saved choice and email from PlayerPrefs. Update moves focus from the email field to the
 * password field on Return, Tab or keypad Enter, and submits from the password field. Disabling
 * the form writes the choice back through RememberEmail.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Wellatec.Core.UI;

public class PCMenuLogin : MonoBehaviour
{
    public InputField emailField;
    public InputField passwordField;
    public Button signInButton;
    public Button signUpButton;
    public Toggle saveEmailToggle;

    private int rememberEmail;
    private string savedEmail;

    void Awake()
    {
        // The flag is stored as an int, with 1 meaning remember; a missing key reads as 0.
        rememberEmail = PlayerPrefs.GetInt("rememberEmail", 0);
        savedEmail = PlayerPrefs.GetString("savedEmail");

        if(rememberEmail == 1)
        {
            emailField.text = savedEmail;
        }
        saveEmailToggle.SetValue(rememberEmail == 1);
    }

    private void OnEnable()
    {
        signInButton.interactable = true;
        signUpButton.interactable = true;
    }

    private void OnDisable()
    {
        // Saves with the current flag, so the email text is written on each disable only while
        // remembering is on; otherwise an empty string is stored.
        RememberEmail(rememberEmail == 1);
    }

    // Update is called once per frame
    void Update()
    {
        if(EventSystem.current.currentSelectedGameObject == null)
        {
            return;
        }

        // Focus has already moved to the password field by this point. Without this flag, the
        // second check would see that field selected and submit in the same frame.
        bool blockOther = false;
        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if(string.Equals(EventSystem.current.currentSelectedGameObject.name, "LoginEmailInput"))
            {
                passwordField.Select();
                blockOther = true;
            }
        }

        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if(string.Equals(EventSystem.current.currentSelectedGameObject.name, "LoginPasswordInput") && !blockOther)
            {
                signInButton.onClick.Invoke();
            }
        }
    }

    public void RememberEmail(bool _val)
    {
        // Keeps the field text in memory even when the option is off, but writes an empty email to
        // PlayerPrefs in that case.
        rememberEmail = _val ? 1 : 0;
        savedEmail = emailField.text;
        PlayerPrefs.SetInt("rememberEmail", rememberEmail);
        PlayerPrefs.SetString("savedEmail", _val ? savedEmail : string.Empty);
    }
}
