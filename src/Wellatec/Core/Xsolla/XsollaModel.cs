using UnityEngine;

namespace Wellatec.Core.Xsolla
{
    /// <summary>
    /// Opens the Xsolla pages of the GM subscription in the browser. The purchase itself happens on Xsolla's side and
    /// reaches the user's data through the billing service; nothing here grants it.
    /// </summary>
    public class XsollaModel
    {
        private const string PayStationURL = "https://secure.xsolla.com/paystation3/";
        private const string SandboxPayStationURL = "https://sandbox-secure.xsolla.com/paystation3/";

        /// <summary>
        /// Opens the Pay Station to buy the subscription, the sandbox one for test purchases.
        /// </summary>
        public void OnXsollaPaystationOpened(bool _sandbox)
        {
            Debug.Log($"{nameof(XsollaModel)}: Opening the {(_sandbox ? "sandbox " : string.Empty)}Pay Station.");
            Application.OpenURL(_sandbox ? SandboxPayStationURL : PayStationURL);
        }

        /// <summary>
        /// Opens the Pay Station where a subscription bought through Xsolla (as on Android) is managed.
        /// </summary>
        public void OpenAndroidSubscriptionPage()
        {
            Debug.Log($"{nameof(XsollaModel)}: Opening the subscription management page.");
            Application.OpenURL(PayStationURL);
        }
    }
}
