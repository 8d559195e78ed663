using UnityEngine;

namespace Host
{
    public partial class ClientScene
    {
        public MenuUIController menu;

        /// <summary>The menu scene (build index 2, loaded by AppManager.LoadMenu).</summary>
        private void BuildMenu(Transform _root)
        {
            menu = Child(_root, "MenuUIController").AddComponent<MenuUIController>();
            Fill(menu);
            BuildLogin(_root);
        }
    }
}
