/*
 * Drives the store window. Setup shows a loading screen, creates a StoreHandler, pairs each
 * monthly subscription with its yearly version into element view models and, for subscribed users,
 * fetches the link that manages the subscription. The selected product lives in
 * currentlySelectedProduct and is changed through ChangeSelectedProduct, which re-raises every
 * dependent binding and refreshes each element's highlights. Buying opens the handler's payment
 * station and sets a flag, and the next focus regain runs CheckPurchase, whose result
 * DisplayPurchaseConfirmation reports. Promo codes are verified by the handler, announced in a
 * dialogue and followed by clearing the selection.
 */
using Wellatec.Core.UI;
using Wellatec.Core.UI.ViewModels;
using Evleren.Core;
using Evleren.Core.Postgres.Datatypes;
using System;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityWeld;
using UnityWeld.Binding;

namespace Wellatec.Ardent.CK.IAP
{
    [Binding]
    public class StoreVM : MonoBehaviourViewModel
    {
        /// <summary>
        /// Assigned in Setup and read by all of the price, discount, promo, purchase and
        /// subscription lookups below.
        /// </summary>
        private StoreHandler m_handler;
        /// <summary>
        /// Loading screen shared by Setup and the purchase check. It is null when none is showing,
        /// which is how OnApplicationFocus decides whether to create one.
        /// </summary>
        private LoadingVM m_loadingVM;
        /// <summary>
        /// Set when the purchase button opens checkout and cleared only after a successful
        /// subscription confirmation. Until then, every focus regain runs the purchase check again.
        /// </summary>
        private bool m_purchaseButtonPressed;

        /// <summary>
        /// Null means nothing is selected, and each product-dependent binding tests for null before
        /// reading it.
        /// </summary>
        public DBProduct currentlySelectedProduct { get; private set; }

        [Binding]
        /// <summary>Check if the selected product can be purchased through the Friends Store or not.</summary>
        /// <returns>True if the selected project can be purchased through the store.</returns>
        public bool purchaseButtonInteractable
        {
            // Reads the raw link field rather than manageButtonLink. A stored "appstore" value
            // therefore shows no manage link but still disables purchasing, as any non-empty link
            // does.
            get { return currentlySelectedProduct != null && string.IsNullOrEmpty(m_manageButtonLink); }
        }

        [Binding]
        /// <summary>Retrieves the boolean result based on if the product details panel is showing the default text or not.</summary>
        /// <returns>True if the default text is appearing and false if not.</returns>
        public bool defaultPanelTextVisible
        {
            // True whenever the description is empty. That covers both no selection and a selected
            // product whose description is empty or null.
            get { return string.IsNullOrEmpty(productDescription); }

        }

        private ObservableList<SubscriptionProductElementVM> m_productElements = new ObservableList<SubscriptionProductElementVM>();
        [Binding]
        /// <summary>Get or set the ObservableList of SubscriptionProductElementVMs. It will return the current ObservableList on get. Set and the ObservableList will update the element components on the screen.</summary>
        public ObservableList<SubscriptionProductElementVM> productElements
        {
            get { return m_productElements; }
            set
            {
                m_productElements = value;
                OnPropertyChanged(nameof(productElements));
            }
        }

        [Binding]
        /// <summary>Returns the currently selected product's name as a string. If no product is selected will return an empty string.</summary>
        public string productName
        {
            get { return currentlySelectedProduct != null ? currentlySelectedProduct.name : String.Empty; }
        }

        [Binding]
        /// <summary>Returns the currently selected product's description as a string. If no product is selected will return an empty string.</summary>
        public string productDescription
        {
            get { return currentlySelectedProduct != null ? currentlySelectedProduct.description : String.Empty; }
        }

        [Binding]
        /// <summary>Returns the currently selected product's price as a string. If a produc is not selected will return an empty string.</summary>
        public string productPrice
        {
            // Price and discount text come from the handler, looked up by the product identifier
            // rather than read from DBProduct fields.
            get { return currentlySelectedProduct != null ? m_handler.FindPrice(currentlySelectedProduct.product) : String.Empty; }
        }

        [Binding]
        public string productDiscount
        {
            get { return currentlySelectedProduct != null ? m_handler.FindDiscount(currentlySelectedProduct.product) : String.Empty; }
        }

        [Binding]
        public string userEmailText
        {
            get { return "<b>Email: </b>" + AppManager.Instance.currentUserEmail; }
        }

        [Binding]
        public string userSubscriptionText
        {
            // The same SubscriptionType() value is compared with "None" in Setup, and this text is
            // re-raised after a successful subscription purchase.
            get { return "<b>Subscription: </b>" + AppManager.Instance.currentUser.SubscriptionType(); }
        }

        private string m_manageButtonLink;
        [Binding]
        public string manageButtonLink
        {
            // "appstore" is stored but exposed as empty, so bindings get no link to open. The raw
            // value is still read by purchaseButtonInteractable.
            get { return m_manageButtonLink == "appstore" ? string.Empty : m_manageButtonLink; }
            set
            {
                m_manageButtonLink = value;
                OnPropertyChanged(nameof(manageButtonLink));
                // Raised here because the purchase button state depends on the raw link value.
                OnPropertyChanged(nameof(purchaseButtonInteractable));
            }
        }

        [SerializeField]
        [Tooltip("Enable to launch Xsolla in sandbox mode.")]
        private bool m_xsollaSandboxMode;
        [Binding]
        public bool xsollaSandboxMode
        {
            get { return m_xsollaSandboxMode; }
            set
            {
                m_xsollaSandboxMode = value;
                OnPropertyChanged(nameof(xsollaSandboxMode));
            }
        }

        [Binding]
        public bool sandboxToggleVisible
        {
            get { return AppManager.Instance.isDev || AppManager.Instance.isTester; }
        }

        [Binding]
        public bool displayingPlayer
        {
            // Matches any identifier containing "player", so a monthly plan and its yearly variant
            // both count.
            get { return currentlySelectedProduct != null && currentlySelectedProduct.product.Contains("player"); }
        }

        private bool m_sparksPopupVisible;
        [Binding]
        public bool sparksPopupVisible
        {
            get { return m_sparksPopupVisible; }
            private set
            {
                m_sparksPopupVisible = value;
                OnPropertyChanged(nameof(sparksPopupVisible));
            }
        }

        private bool m_promoCodePopupVisible;
        [Binding]
        public bool promoCodePopupVisible
        {
            get { return m_promoCodePopupVisible; }
            set
            {
                m_promoCodePopupVisible = value;
                OnPropertyChanged(nameof(promoCodePopupVisible));
            }
        }

        private string m_promoCodeInputText;
        [Binding]
        public string promoCodeInputText
        {
            get { return m_promoCodeInputText; }
            set
            {
                m_promoCodeInputText = value;
                OnPropertyChanged(nameof(promoCodeInputText));
            }
        }

        [Binding]
        public async Task OnPromoCodeApplyButtonPressed()
        {
            // After the handler accepts a code, the count in its promoCodes list decides which
            // message is shown.
            bool applied = await m_handler.VerifyPromoCode(promoCodeInputText);

            if (applied)
            {
                string message = "Your promo code has granted you ";
                if (m_handler.promoCodes.Count == 1)
                {
                    // A single code names one product, which is found by identifier. Its name gets
                    // a " (Yearly)" suffix when the identifier contains "_yearly", so "abc_yearly"
                    // shows as its name plus "(Yearly)".
                    var product = m_handler.products.Find(product => m_handler.promoCodes[0].product == product.product);

                    string productName = product.name;

                    if (product.product.Contains("_yearly"))
                        productName += " (Yearly)";

                    message += "a discount on the following product!\n\n" + productName;
                }
                else
                {
                    message += "a discount on multiple products! Please select a product in order to see your discount.";
                }

                // Closing this dialogue calls the toggle below, which hides the promo popup opened
                // by OnPromoCodeButtonPressed.
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Successfully applied promo code!", message, OnPromoCodePopupCloseButtonPressed);
                // Clearing the selection returns the panel to its default text, so the next
                // selection rereads price and discount from the handler.
                ChangeSelectedProduct(null);
                promoCodeInputText = String.Empty;
            }
            else
            {
                InterfaceFactory.Instance.CreateDialogueBox().SetupAsErrorPopup("Promo code incorrect.", promoCodeInputText + " is not a valid promo code. Please check your code and try again.");
            }
        }

        [Binding]
        public void OnPromoCodePopupCloseButtonPressed()
        {
            // Toggles rather than hides, because it also serves as the callback of the success
            // dialogue.
            promoCodePopupVisible = !promoCodePopupVisible;
        }

        [Binding]
        public void OnPromoCodeButtonPressed()
        {
            promoCodePopupVisible = true;
        }

        [Binding]
        public void OnSparksButtonPressed()
        {
            sparksPopupVisible = !sparksPopupVisible;
        }

        [Binding]
        public void OnPurchaseButtonPressed()
        {
            if (currentlySelectedProduct == null)
            {
                Debug.LogWarning("StoreVM: Purchase button has been pressed with no currently selected product!");
                return;
            }

            // Only records that checkout was opened; verification waits until the app regains
            // focus.
            m_purchaseButtonPressed = true;

            m_handler.OpenXsollaPaystation(currentlySelectedProduct, m_xsollaSandboxMode);
        }

        [Binding]
        public void OnManageButtonPressed()
        {
            // The payment-station value reopens the handler's station without a product. Any other
            // link, including the empty string exposed for "appstore", is handed to
            // Application.OpenURL.
            if (manageButtonLink == "xsolla")
                m_handler.OpenXsollaPaystation(m_xsollaSandboxMode);
            else
                Application.OpenURL(manageButtonLink);
            
        }

        [Binding]
        public void OnCloseButtonPressed()
        {
            interfaceElement.CloseWindow();
        }

        public async Task Setup()
        {
            m_loadingVM = CreationKitUIHandler.Instance.CreateLoadingScreen();
            // Shown before the awaited handler creation and subscription lookup, and closed once
            // both finish.
            m_loadingVM.Setup("Working...", false, true);

            // Cleared before the elements are built, so no element starts out highlighted.
            currentlySelectedProduct = null;
            m_handler = await StoreHandler.CreateAsync();

            // Appends to productElements without clearing it first.
            CreateProductElements();

            // Users whose subscription is "None" keep a null link, which leaves purchasing enabled
            // once a product is chosen.
            if (AppManager.Instance.currentUser.SubscriptionType() != "None")
                await FindExistingSubscriptionStore();

            m_loadingVM?.CloseVM();
            // Cleared so that a later focus check creates a fresh loading screen.
            m_loadingVM = null;
        }

        public void ChangeSelectedProduct(DBProduct _product)
        {
            // Each dependent property is re-raised, and each element then recomputes its monthly
            // and yearly highlight by comparing against this field.
            currentlySelectedProduct = _product;

            OnPropertyChanged(nameof(purchaseButtonInteractable));
            OnPropertyChanged(nameof(productName));
            OnPropertyChanged(nameof(productDescription));
            OnPropertyChanged(nameof(defaultPanelTextVisible));
            OnPropertyChanged(nameof(productPrice));
            OnPropertyChanged(nameof(productDiscount));
            OnPropertyChanged(nameof(displayingPlayer));

            foreach (var element in productElements)
                element.UpdateSelectedButtons();
        }

        private void CreateProductElements()
        {
            // Sorting by name and then reversing gives descending order, so names A, C, B are
            // visited as C, B, A.
            foreach (var product in m_handler.products.OrderBy(product => product.name).Reverse())
            {
                // Only monthly subscription entries start a pair. Yearly entries and other
                // categories, such as currency, are skipped.
                if (product.productcategory != "Subscription" || product.product.Contains("_yearly"))
                    continue;

                DBProduct monthlyProduct = product;
                // The yearly partner's identifier must be the monthly identifier plus "_yearly",
                // so "abc" pairs with "abc_yearly". A monthly product without such a partner gets
                // no element.
                DBProduct yearlyProduct = m_handler.products.Find(pairProduct => pairProduct.product == monthlyProduct.product + "_yearly");

                if (yearlyProduct == null)
                    continue;

                var element = new SubscriptionProductElementVM();
                element.Setup(monthlyProduct, yearlyProduct, this);
                productElements.Add(element);
            }
        }

        private void OnApplicationFocus(bool _focus)
        {
            // A focus regain after checkout was opened triggers verification. Focus losses, and
            // regains with no pending purchase, do nothing.
            if (_focus && m_purchaseButtonPressed)
            {
                // Reuses an open loading screen, so repeated focus events do not stack screens.
                if (m_loadingVM == null)
                {
                    m_loadingVM = CreationKitUIHandler.Instance.CreateLoadingScreen();
                    m_loadingVM.Setup("Working...", false, true);
                }

                // The task is discarded so the focus callback returns while the check keeps
                // running.
                _ = CheckPurchase();
            }
        }

        private async Task CheckPurchase()
        {
            // A promo apply clears the selection; the check then waits for a product to be chosen
            // again, and only the loading screen is closed.
            string category = currentlySelectedProduct?.productcategory;

            // Subscription and currency products are checked by the handler, with the flag marking
            // a currency purchase. The handler reports back through DisplayPurchaseConfirmation.
            if (category == "Subscription" || category == "Currency")
                await m_handler.CheckPurchaseAttempt(category == "Currency", DisplayPurchaseConfirmation);
            else
                DisplayPurchaseConfirmation(false);
        }

        private void DisplayPurchaseConfirmation(bool _success)
        {
            // The loading screen is closed for every result, success or not.
            m_loadingVM?.CloseVM();
            m_loadingVM = null;

            // Only a successful subscription purchase refreshes the subscription text and manage
            // link, shows the dialogue and clears the pending flag. Failures and currency
            // purchases leave the flag set.
            if (_success && currentlySelectedProduct != null && currentlySelectedProduct.productcategory == "Subscription")
            {
                OnPropertyChanged(nameof(userSubscriptionText));
                InterfaceFactory.Instance.CreateDialogueBox().Setup("Purchase Complete!", "You have successfully bought a " + currentlySelectedProduct.name + "!");
                _ = FindExistingSubscriptionStore();
                m_purchaseButtonPressed = false;
            }
        }

        private async Task FindExistingSubscriptionStore()
        {
            // The manageButtonLink setter also re-raises purchaseButtonInteractable, so the
            // returned link can switch purchasing on or off.
            manageButtonLink = await m_handler.CheckSubscriptionStore();
        }
    }
}
