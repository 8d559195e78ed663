/*
 * Validates a sign-up password form and starts account creation. The first field must be at least
 * six characters long, and both fields must match; otherwise a dialogue box explains the problem.
 * On a match, the three buttons are disabled while the FirebaseLogin sign-up call is awaited, then
 * re-enabled, and menuController switches to element 0.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Obsolete]
public class CheckPassword : MonoBehaviour
{
    [SerializeField]
    InputField m_firstPassword;

    [SerializeField]
    InputField m_secondPassword;

    [SerializeField]
    Button m_finishButton;

    [SerializeField]
    Button m_resendButton;

    [SerializeField]
    Button m_returnButton;

    [SerializeField]
    MenuUIController menuController;

    /// <summary>
    /// Resets all three buttons to interactable each time this component becomes enabled.
    /// </summary>
    void OnEnable()
    {
        m_finishButton.interactable = true;
        m_resendButton.interactable = true;
        m_returnButton.interactable = true;
    }

    /// <summary>
    /// Progress to the login menu.
    /// </summary>
    public async void CheckCorrectPassword()
    {
        //if password length is less than 6
        if (m_firstPassword.text.Length < 6)
        {
            // Only the first field's length is checked, so "abcde" (5 characters) is rejected and
            // "abcdef" passes; the second field only has to equal it.
            var dialogueBox = InterfaceFactory.Instance.CreateDialogueBox();
            dialogueBox.Setup("Password too Short", "The password you have entered is too short. Please enter a password longer " +
                    "than 5 characters", null, "");
            return;
        }
        //if the passwords match
        if (String.Equals(m_firstPassword.text, m_secondPassword.text))
        {
            // Disabled before the await so the buttons can't be pressed while sign-up is pending.
            m_finishButton.interactable = false;
            m_resendButton.interactable = false;
            m_returnButton.interactable = false;

            await FirebaseLogin.Instance.SignUpWithEmailAndPassword();

            m_finishButton.interactable = true;
            m_resendButton.interactable = true;
            m_returnButton.interactable = true;
            //go to the password screen
            menuController.EnableMenuElement(0);
        }
        else
        {
            var dialogueBox = InterfaceFactory.Instance.CreateDialogueBox();
            dialogueBox.Setup("Passwords Don't Match", "The passwords you have entered don't match.", null, "");
        }
    }
}
