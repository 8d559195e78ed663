/*
 * Backs the subscription window's data-bound UI: it shows the current subscription state and
 * routes the purchase button to the right store flow. On Awake it creates the XsollaModel and
 * hides the alert icon. Start queues Setup on the main thread. Setup reads AppManager's hasGmSub
 * flag and, for subscribers, looks up which store the newest active purchase came from. It then
 * picks the copy, button label and visibility, and the renewal text. OnPurchaseButtonClicked uses
 * the m_androidSubPurchased flag that Setup leaves behind, so which action the button takes
 * depends on Setup having finished first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Wellatec.Core.Xsolla;
using Wellatec.Core.UI;

using UnityEngine;

using UnityWeld.Binding;
using Evleren.Core;
using Evleren.Core.Postgres.Datatypes;
using Evleren.Core.Postgres;


namespace Wellatec.Core.IAP
{
    /// <summary>
    /// Each property setter stores the value and then raises OnPropertyChanged with its own name,
    /// so any bound view refreshes straight away.
    /// </summary>
    [Binding]
    public class SubscriptionWindowViewModel : MonoBehaviourViewModel
    {
        // Fields ---

        private bool m_alertIconVisible;
        private bool m_subscriptionWindowOpened;

        private string m_subscriptionInfoText;

        private bool m_purchaseButtonVisible;
        private string m_purchaseButtonText;

        /// <summary>
        /// Cleared to an empty string in the branch for a subscriber whose store is not recognised,
        /// so no renewal date shows in that case.
        /// </summary>
        private string m_iosSubscriptionRenewDateText = string.Empty;

        /// <summary>
        /// Set only by GetSubscriptionStore. It stays empty when the query returns nothing, which
        /// sends Setup into its final fallback branch.
        /// </summary>
        private string m_storePurchasedOn = string.Empty;

        private XsollaModel m_model;

        /// <summary>
        /// These copy strings are serialized, so the values set in the Inspector win over these
        /// defaults.
        /// </summary>
        [SerializeField, TextArea] private string m_noSubscriptionCopy = "You currently do not have a GM subscription. You will be able to save sessions, but will not be able to run them.\n\nPlease purchase a subscription using the button below.";
        [SerializeField, TextArea] private string m_hasGMSubscriptionCopy = "You have a GM subscription!\n\nTo run sessions that you have created, please download the Ardent Roleplay mobile app.";
        [SerializeField, TextArea] private string m_hasGMSubscriptionOnXsollaAndroidCopy = "You have a GM subscription!\n\nTo run sessions that you have created, please download the Ardent Roleplay mobile app.\n\nIn order to manage your subscription, please use the button below.";

        /// <summary>
        /// Set to true only when the newest purchase's store is "xsolla". It turns the purchase
        /// button into a link to the Android subscription page.
        /// </summary>
        private bool m_androidSubPurchased;

        /// <summary>
        /// Passed to the Xsolla paystation call so purchases can run against its sandbox.
        /// </summary>
        [SerializeField] private bool m_sandboxMode;
        // Properties ---

        [Binding]
        public bool alertIconVisible
        {
            get { return m_alertIconVisible; }
            set
            {
                m_alertIconVisible = value;
                OnPropertyChanged(nameof(alertIconVisible));
            }
        }

        [Binding]
        public bool subscriptionWindowOpened
        {
            get
            {
                return m_subscriptionWindowOpened;
            }
            set
            {
                m_subscriptionWindowOpened = value;
                OnPropertyChanged(nameof(subscriptionWindowOpened));
            }
        }

        [Binding]
        public string subscriptionInfoText
        {
            get
            {
                return m_subscriptionInfoText;
            }
            set
            {
                m_subscriptionInfoText = value;
                OnPropertyChanged(nameof(subscriptionInfoText));
            }
        }

        [Binding]
        public bool purchaseButtonVisible
        {
            get
            {
                return m_purchaseButtonVisible;
            }
            set
            {
                m_purchaseButtonVisible = value;
                OnPropertyChanged(nameof(purchaseButtonVisible));
            }
        }

        [Binding]
        public string purchaseButtonText
        {
            get
            {
                return m_purchaseButtonText;
            }
            set
            {
                m_purchaseButtonText = value;
                OnPropertyChanged(nameof(purchaseButtonText));
            }
        }

        [Binding]
        public string iosSubscriptionRenewDateText
        {
            get { return m_iosSubscriptionRenewDateText; }
            set
            {
                m_iosSubscriptionRenewDateText = value;
                OnPropertyChanged(nameof(iosSubscriptionRenewDateText));
            }
        }

        // Methods ---
        [Binding]
        public void OnPurchaseButtonClicked() 
        {
            // Subscribers from the "xsolla" store get the management page. Every other case,
            // including users with no subscription, opens the paystation.
            if (m_androidSubPurchased == true)
            {
                m_model.OpenAndroidSubscriptionPage();
            }
            else
            {
                m_model.OnXsollaPaystationOpened(m_sandboxMode);
            }

        }

        [Binding]
        public void OnSubscriptionButtonClicked() {

            subscriptionWindowOpened = true;
        }

        [Binding]
        public void OnCloseButtonClicked()
        {
            subscriptionWindowOpened = false;
        }

        /// <summary>
        /// m_model must exist before any button click, because both purchase paths dereference it.
        /// </summary>
        protected override void OnUnityAwake()
        {
            m_model = new XsollaModel();
            alertIconVisible = false;
        }

        private void Start()
        {
            // The async Setup is handed to the dispatcher as a lambda, so the awaits and property
            // changes inside it run on Unity's main thread.
            Dispatcher.RunOnMainThread(async () => await Setup());
        }

        private async Task Setup()
        {
            if (AppManager.Instance.hasGmSub == true)
            {
                // Awaited before the branches below, because they compare m_storePurchasedOn,
                // which this call fills in.
                await GetSubscriptionStore();
                // This runs for every subscriber branch, so SubscriptionRenewDateTime (copied from
                // the user's subscriptionperiod by UserSubscriptionHandler) must parse. It is
                // reduced to the date only, for example yyyy-MM-dd.
                string renewalDate = DateTime.Parse(AppManager.Instance.SubscriptionRenewDateTime).ToString("yyyy-MM-dd");
                // The "appstore" case shows the same copy and Manage button as "xsolla" but leaves
                // m_androidSubPurchased false. Clicking its button therefore opens the paystation.
                if (m_storePurchasedOn == "appstore")
                {
                    purchaseButtonText = "Manage";
                    subscriptionInfoText = m_hasGMSubscriptionOnXsollaAndroidCopy;
                    iosSubscriptionRenewDateText = "Renews on: \n" + renewalDate;
                    purchaseButtonVisible = true;
                }
                else if(m_storePurchasedOn == "xsolla")
                {
                    purchaseButtonText = "Manage";
                    subscriptionInfoText = m_hasGMSubscriptionOnXsollaAndroidCopy;
                    iosSubscriptionRenewDateText = "Renews on: \n" + renewalDate;
                    purchaseButtonVisible = true;
                    m_androidSubPurchased = true;
                }
                else if (m_storePurchasedOn == "googleplay")
                {
                    // Google Play subscribers get no button, but the renewal date is still shown.
                    purchaseButtonVisible = false;
                    iosSubscriptionRenewDateText = "Renews on: \n" + renewalDate;
                    subscriptionInfoText = m_hasGMSubscriptionCopy;
                }
                else
                {
                    // This is reached when the store string is empty or has any other value, such
                    // as when no active purchase row was found.
                    purchaseButtonVisible = false;
                    subscriptionInfoText = m_hasGMSubscriptionCopy;
                    iosSubscriptionRenewDateText = "";
                }
                alertIconVisible = false;
            }
            else
            {
                // Non-subscribers see the alert icon and a Purchase button, and no renewal text is
                // set on this path.
                alertIconVisible = true;
                purchaseButtonText = "Purchase";
                purchaseButtonVisible = true;
                subscriptionInfoText = m_noSubscriptionCopy;
            }
        }

        private async Task GetSubscriptionStore()
        {
            // Filters subscription purchases to the current user's rows whose subscriptionstatus
            // is not 0. A null user id is escaped as an empty string.
            string uri = PostgreSQLAccessor.Instance.GetBaseURI<DBSubscriptionPurchase>() + $"?and=(user.eq.{Uri.EscapeDataString(AppManager.Instance.currentUserId ?? string.Empty)}, subscriptionstatus.not.eq.0)";
            var dbSubscriptions = await PostgreSQLAccessor.Instance.GetRequestData<List<DBSubscriptionPurchase>>(uri); 
            // Query Subscription Purchases
            if (dbSubscriptions != null && dbSubscriptions.Count > 0)
            {
                // Each transaction id is expected to be the user id followed by a number. Removing
                // the id leaves that number, which becomes DateTime ticks; for example, the id
                // plus "5000" sorts as 5000 ticks. Sorting by those ticks, newest first, lets the
                // most recent purchase decide the store.
                var sortedDbSubscriptions = dbSubscriptions.OrderByDescending(x => new DateTime(long.Parse(x.transaction.Replace(AppManager.Instance.currentUserId, "")))).ToList();
                m_storePurchasedOn = sortedDbSubscriptions[0].store;
            }
        }

        [Binding]
        public void OpenStoreDebug()
        {
            // Builds a store view model through CreationKitUIHandler and sets it up at once,
            // bypassing the subscription checks above.
            CreationKitUIHandler.Instance.CreateStoreVM().Setup();
        }
    }
}
