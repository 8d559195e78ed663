using UnityEngine;
using UnityEngine.UI;
using Wellatec.Core.IAP;

namespace Host
{
    public partial class ClientScene
    {
        public SubscriptionWindowViewModel subscriptionWindow;
        public Button subscriptionPurchaseButton, storeButton;

        /// <summary>The creation kit's GM-subscription window, with its purchase (or manage) button and the store button.</summary>
        private void BuildStore(Transform _root)
        {
            // The window is created first, since both listeners are its methods.
            subscriptionWindow = Child(_root, "SubscriptionWindow", true).AddComponent<SubscriptionWindowViewModel>();
            subscriptionPurchaseButton = Child(subscriptionWindow.transform, "PurchaseButton", true).AddComponent<Button>();
            subscriptionPurchaseButton.onClick.AddListener(subscriptionWindow.OnPurchaseButtonClicked);
            // Both buttons are children of the window, so they show and hide with it.
            storeButton = Child(subscriptionWindow.transform, "StoreButton", true).AddComponent<Button>();
            storeButton.onClick.AddListener(subscriptionWindow.OpenStoreDebug);
        }
    }
}
