using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {
        public FirebaseLogin login;
        public PCMenuLogin pcLogin;

        /// <summary>The menu's sign-in, sign-up and account parts.</summary>
        private void BuildLogin(Transform _root)
        {
            login = Child(_root, "FirebaseLogin").AddComponent<FirebaseLogin>();
            Fill(login);
            pcLogin = Child(_root, "PCMenuLogin").AddComponent<PCMenuLogin>();
            Set(pcLogin, "emailField", login.loginEmailInput);
            Set(pcLogin, "passwordField", login.loginPasswordInput);
            Set(pcLogin, "signInButton", login.signIn);
            Set(pcLogin, "signUpButton", login.signUp);
            Fill(pcLogin);
        }
    }
}
