/*
 * Builds the menu scene's sign-in, sign-up and account parts and the creation kit's developer
 * panel, and offers Get for reading a field by name. FirebaseLogin's inputs and buttons are shared
 * with PCMenuLogin and CheckPassword, so login is built and filled first. BuildLogin wires
 * menu.OpenSignUp, so menu must already exist, which BuildMenu ensures by calling it last.
 */
using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {
        public FirebaseLogin login;
        public PCMenuLogin pcLogin;
        public CheckPassword checkPassword;
        public FirebaseAuthVerifier authVerifier;
        public UploadFileHandler uploadFileHandler;
        /// <summary>The developer panel: its object starts hidden (ToggleButtonsVisible shows it).</summary>
        public DeveloperSessionCreator developerPanel;

        /// <summary>The menu's sign-in, sign-up and account parts.</summary>
        private void BuildLogin(Transform _root)
        {
            login = Child(_root, "FirebaseLogin").AddComponent<FirebaseLogin>();
            // The lines below read login's inputs and buttons, which this method never assigns, so
            // Fill(login) has to run before them.
            Fill(login);
            // PCMenuLogin finds the fields by these object names.
            login.loginEmailInput.name = "LoginEmailInput";
            login.loginPasswordInput.name = "LoginPasswordInput";
            login.signIn.onClick.AddListener(login.LoginWithEmailAndPassword);
            login.signUp.onClick.AddListener(menu.OpenSignUp);

            pcLogin = Child(_root, "PCMenuLogin").AddComponent<PCMenuLogin>();
            // PCMenuLogin gets the same field and button objects as FirebaseLogin, not copies.
            Set(pcLogin, "emailField", login.loginEmailInput);
            Set(pcLogin, "passwordField", login.loginPasswordInput);
            Set(pcLogin, "signInButton", login.signIn);
            Set(pcLogin, "signUpButton", login.signUp);
            Fill(pcLogin);
            pcLogin.saveEmailToggle.onValueChanged.AddListener(pcLogin.RememberEmail);

            checkPassword = Child(_root, "CheckPassword").AddComponent<CheckPassword>();
            Set(checkPassword, "m_firstPassword", login.createPasswordInput);
            Set(checkPassword, "m_secondPassword", login.createVerifyPassword);
            Fill(checkPassword);
            // These two buttons are read only after Fill(checkPassword), since this method does
            // not set them.
            Get<UnityEngine.UI.Button>(checkPassword, "m_finishButton").onClick.AddListener(checkPassword.CheckCorrectPassword);
            Get<UnityEngine.UI.Button>(checkPassword, "m_resendButton").onClick.AddListener(login.ReSendEmailValidation);

            uploadFileHandler = Child(_root, "UploadFileHandler").AddComponent<UploadFileHandler>();
        }

        /// <summary>The creation kit's developer panel (it sets the open campaign's type): hidden until shown.</summary>
        private void BuildDeveloperPanel(Transform _root)
        {
            GameObject developerObject = Child(Child(_root, "DeveloperPanel", true).transform, "DeveloperSessionCreator", true);
            // The object is deactivated before AddComponent, so Unity defers the panel's Awake and
            // OnEnable until the object is first activated.
            developerObject.SetActive(false);
            developerPanel = developerObject.AddComponent<DeveloperSessionCreator>();
            Fill(developerPanel);
        }

        /// <summary>A serialized field's value.</summary>
        public static T Get<T>(object _target, string _field)
        {
            // GetField searches the runtime type for an instance field, public or not. A missing
            // name gives null, so GetValue throws a NullReferenceException, and a wrong T throws
            // InvalidCastException.
            return (T)_target.GetType().GetField(_field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(_target);
        }
    }
}
