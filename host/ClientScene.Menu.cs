using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {
        public MenuUIController menu;
        public FirebaseLogin login;
        public PCMenuLogin pcLogin;

        /// <summary>The menu scene (build index 2, loaded by AppManager.LoadMenu).</summary>
        private void BuildMenu(Transform _root)
        {
            menu = Child(_root, "MenuUIController").AddComponent<MenuUIController>();
            Fill(menu);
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
