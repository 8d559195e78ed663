/*
 * Loads store data through a database accessor and opens Xsolla Pay Station checkouts for the
 * current user. StoreAccessor holds static queries: products in the subscription or currency
 * categories, promo codes by text, the store of the user's newest active subscription purchase,
 * and a token request to the Xsolla merchant API. StoreHandler is built through CreateAsync, which
 * loads products before handing out the instance. VerifyPromoCode fills promoCodes, which
 * FindXsollaID and FindDiscount then read, so a verified code changes the plan used at checkout
 * and the discount text shown. After checkout, CheckPurchaseAttempt refreshes user data to detect
 * whether the purchase went through.
 */
using Evleren.Core;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;
using Evleren.Core.Utils;
using Wellatec.Core.Utils;
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using System.Globalization;
using System;

namespace Wellatec.Ardent.CK.IAP
{
    public static class StoreAccessor
    {
        /// <summary>
        /// Shape that JsonUtility fills from the token response; JsonUtility maps public fields by
        /// name, so the field must keep the JSON key's name.
        /// </summary>
        [Serializable]
        private class XsollaToken
        {
            public string token = null;
        }

        /// <summary>The billing (Xsolla) merchant API's address; the host points it at this machine.</summary>
        public static string xsollaApiBaseUri = "https://api.xsolla.com";

        /// <summary>
        /// nameof yields the enum member names, so the filter matches rows whose productcategory
        /// text is exactly Subscription or Currency, and renaming those members changes the query.
        /// </summary>
        public static async Task<List<DBProduct>> GetStoreProducts()
        {
            string uri = PostgreSQLAccessor.Instance.GetBaseURI<DBProduct>() + $"?or=(productcategory.eq.{nameof(DBProduct.CATEGORIES.Subscription)}, productcategory.eq.{nameof(DBProduct.CATEGORIES.Currency)})";
            return await PostgreSQLAccessor.Instance.GetRequestData<List<DBProduct>>(uri);
        }

        /// <summary>
        /// Posts the given JSON to the merchant token endpoint, with _authToken used as the already
        /// encoded Basic credential. It then returns the token field of the response body, which
        /// stays null if the body has no such field.
        /// </summary>
        public static async Task<string> RetrieveXsollaToken(string _xsollaJson, string _merchantId, string _authToken)
        {
            string uri = $"{xsollaApiBaseUri}/merchant/v2/merchants/{_merchantId}/token";
            UnityWebRequest request = UnityWebRequest.Post(uri, _xsollaJson);
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", $"Basic {_authToken}");
            // Replaces the handler that Post created, so the body goes out as raw UTF-8 bytes
            // under the JSON content type set above.
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(_xsollaJson));
            request.downloadHandler = new DownloadHandlerBuffer();
            await request.SendWebRequest();

            return JsonUtility.FromJson<XsollaToken>(request.downloadHandler.text).token;
        }

        public static async Task<List<DBPromoCode>> GetPromoCodeData(string _promoCode)
        {
            // The code is URI-escaped for an exact match, and null is sent as empty text because
            // EscapeDataString would throw on null.
            string uri = PostgreSQLAccessor.Instance.GetBaseURI<DBPromoCode>() + $"?promocode=eq.{Uri.EscapeDataString(_promoCode ?? string.Empty)}";
            return await PostgreSQLAccessor.Instance.GetRequestData<List<DBPromoCode>>(uri);
        }

        /// <summary>
        /// Fetches the current user's purchases whose subscriptionstatus is not 0 and returns the
        /// store of the newest one, or an empty string when none match.
        /// </summary>
        public static async Task<string> GetSubscriptionStore()
        {
            string subscriptionStore = string.Empty;
            string uri = PostgreSQLAccessor.Instance.GetBaseURI<DBSubscriptionPurchase>() + $"?and=(user.eq.{AppManager.Instance.currentUserId}, subscriptionstatus.not.eq.0)";
            List<DBSubscriptionPurchase> subscriptionPurchases = await PostgreSQLAccessor.Instance.GetRequestData<List<DBSubscriptionPurchase>>(uri);
            
            if(subscriptionPurchases != null && subscriptionPurchases.Count > 0)
            {
                // Each transaction is read as the user ID plus a tick count: removing the user ID
                // leaves digits that become DateTime ticks. For user abc, "abc638000000000000000"
                // sorts by 638000000000000000 ticks; long.Parse throws if anything other than
                // digits remains.
                List<DBSubscriptionPurchase> orderedPurchases = subscriptionPurchases.OrderByDescending(x => new DateTime(long.Parse(x.transaction.Replace(AppManager.Instance.currentUserId, "")))).ToList();
                subscriptionStore = orderedPurchases[0].store;
            }

            return subscriptionStore;
        }
    }

    /// <summary>
    /// The private constructor means instances come only from CreateAsync, so products is loaded
    /// before any caller sees the object.
    /// </summary>
    public class StoreHandler
    {
        private const string ProjectID = "YOUR_PROJECT_ID";
        private const string MerchantID = "YOUR_MERCHANT_ID";
        private const string AuthToken = "YOUR_XSOLLA_AUTH_TOKEN";

        public List<DBProduct> products { get; private set; }

        /// <summary>
        /// After VerifyPromoCode this holds only rows within their date window; FindXsollaID and
        /// FindDiscount take the first entry whose product matches.
        /// </summary>
        public List<DBPromoCode> promoCodes { get; private set; }

        private StoreHandler()
        {

        }

        public static Task<StoreHandler> CreateAsync()
        {
            var ret = new StoreHandler();
            return ret.InitialiseAsync();
        }

        private async Task<StoreHandler> InitialiseAsync()
        {
            products = await StoreAccessor.GetStoreProducts();
            // Starting empty lets FindXsollaID and FindDiscount search the list before any code
            // has been verified.
            promoCodes = new List<DBPromoCode>();
            return this;
        }

        /// <summary>
        /// Does nothing when neither a promo code nor the built-in mapping yields a plan ID.
        /// _sandbox both adds sandbox mode to the request body and selects the sandbox- page host,
        /// so the token and the page stay in the same environment.
        /// </summary>
        public async Task OpenXsollaPaystation(DBProduct _product, bool _sandbox)
        {
            string xsollaId = FindXsollaID(_product.product);
            if (!string.IsNullOrEmpty(xsollaId))
            {
                string token = await StoreAccessor.RetrieveXsollaToken(ConstructXsollaJson(xsollaId, _sandbox), MerchantID, AuthToken);
                Application.OpenURL($"https://{(_sandbox ? "sandbox-" : string.Empty)}secure.xsolla.com/paystation3/?access_token={token}");
            }
        }

        public async Task OpenXsollaPaystation(bool _sandbox)
        {
            // Passing no plan ID leaves out the purchase block, so the request carries only user
            // and project settings.
            string token = await StoreAccessor.RetrieveXsollaToken(ConstructXsollaJson(string.Empty, _sandbox), MerchantID, AuthToken);
            Application.OpenURL($"https://{(_sandbox ? "sandbox-" : string.Empty)}secure.xsolla.com/paystation3/?access_token={token}");
        }

        /// <summary>
        /// Replaces promoCodes with every row matching the entered code, then drops rows outside
        /// their date window; returns true if at least one row remains.
        /// </summary>
        public async Task<bool> VerifyPromoCode(string _enteredCode)
        {
            bool success = false;
            promoCodes.Clear();
            promoCodes = await StoreAccessor.GetPromoCodeData(_enteredCode);

            if(promoCodes.Count == 0)
            {
                return success;
            }

            // Iterates a copy made by ToList, so removing from promoCodes inside the loop does not
            // break the enumeration.
            foreach(DBPromoCode dBPromoCode in promoCodes.ToList())
            {
                // Dates must match yyyy-MM-ddTHH:mm:ss exactly. A failed parse leaves
                // DateTime.MinValue, and the parsed value is compared with UtcNow as it stands.
                DateTime.TryParseExact(dBPromoCode.startdate, "yyyy'-'MM'-'ddTHH':'mm':'ss", null, DateTimeStyles.None, out DateTime startDate);
                DateTime.TryParseExact(dBPromoCode.enddate, "yyyy'-'MM'-'ddTHH':'mm':'ss", null, DateTimeStyles.None, out DateTime endDate);

                // A row with no end date stays valid once its start has passed; a start date that
                // is missing or does not parse becomes MinValue, which is always earlier than now.
                if(string.IsNullOrEmpty(dBPromoCode.enddate) && startDate < DateTime.UtcNow)
                {
                    success = true;
                }
                else if(startDate < DateTime.UtcNow && endDate > DateTime.UtcNow)
                {
                    success = true;
                }
                else
                {
                    promoCodes.Remove(dBPromoCode);
                }
            }

            return success;
        }

        /// <summary>
        /// Builds the body by concatenation, and the braces balance only along these paths:
        /// settings is closed either by the purchase opener or by the first brace of the final
        /// "}}". With an ID the shape is
        /// {"user":{...},"settings":{"project_id":P},"purchase":{"subscription":{"plan_id":"X"}}}.
        /// ProjectID goes in unquoted, so it must be numeric text.
        /// </summary>
        private string ConstructXsollaJson(string _xsollaId, bool _sandbox)
        {
            
            string jsonOut = string.Empty;
            jsonOut += "{\"user\":{\"id\":{\"value\":\"" + $"{AppManager.Instance.currentUserId}\""  + "},";
            jsonOut += "\"email\":{\"value\":\"" + $"{AppManager.Instance.currentUserEmail}\"" + "}}";
            jsonOut += ",\"settings\":{\"project_id\":" + ProjectID;
            if (_sandbox)
                jsonOut += ",\"mode\":\"sandbox\"";

            if (!string.IsNullOrEmpty(_xsollaId))
            {
                jsonOut += "},\"purchase\":{";
                jsonOut += "\"subscription\":{\"plan_id\":\"" + $"{_xsollaId}\"" + "}";
            }

            jsonOut += "}}";
            Debug.Log($"StoreHandler: Opening Xsolla Paystation on browser using JSON: {jsonOut}");
            return jsonOut;
        }

        /// <summary>
        /// Counts the purchase as successful when the wallet grew or the subscription type changed.
        /// Both checks read AppManager.Instance.currentUser rather than dBUser, so they detect a
        /// change only if UpdateUserData refreshes that object.
        /// </summary>
        public async Task CheckPurchaseAttempt(bool _currencyPurchase, Action<bool> _callback)
        {
            // Get current User's Wallet & Subscription type
            int walletBeforePurchase = AppManager.Instance.currentUser.wallet;
            // Both values are captured before any await, so they hold the state from before the
            // refresh.
            string subscriptionBeforePurchase = AppManager.Instance.currentUser.SubscriptionType();

            // Pull user data.
            DBUser dBUser = await UserDataAccessor.PullUserData(AppManager.Instance.currentUserId);
            await UserDataAccessor.UpdateUserData(dBUser);
            // Check for increment in wallet or sub type change

            bool successfulPurchase = AppManager.Instance.currentUser.wallet > walletBeforePurchase || AppManager.Instance.currentUser.SubscriptionType() != subscriptionBeforePurchase;
            // The outcome reaches the caller only through this optional callback, because the Task
            // carries no value.
            _callback?.Invoke(successfulPurchase);
        }

        /// <summary>
        /// appstore and xsolla come back unchanged, googleplay becomes a fixed account
        /// subscriptions page URL, and anything else gives an empty string. That includes the empty
        /// result when the user has no active purchase.
        /// </summary>
        public async Task<string> CheckSubscriptionStore()
        {
            string store = await StoreAccessor.GetSubscriptionStore();

            switch(store)
            {
                case "appstore":
                case "xsolla":
                    return store;
                case "googleplay":
                    return "https://myaccount.google.com/subscriptions";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// A matching promo code takes precedence and supplies its own plan ID. Otherwise six known
        /// product names map to fixed plan IDs, and unknown names give an empty string, which makes
        /// OpenXsollaPaystation do nothing.
        /// </summary>
        private string FindXsollaID(string _product)
        {
            DBPromoCode promoCode = promoCodes.Find(code => code.product == _product);

            if(promoCode == null)
            {
                switch (_product)
                {
                    case "xsolla_playerSubscription":
                        return "6f3nGbOK";
                    case "xsolla_playerSubscription_yearly":
                        return "cXlNcbiw";
                    case "xsolla_gmSubscription":
                        return "KGAYqhWd";
                    case "xsolla_gmSubscription_yearly":
                        return "UuDH8CIx";
                    case "xsolla_gmPartySubscription":
                        return "ijneltYF";
                    case "xsolla_gmPartySubscription_yearly":
                        return "JAY4UF6S";
                    default:
                        return string.Empty;
                }
            }

            return promoCode.xsollaplanid;
        }

        /// <summary>
        /// Returns display text, not a number. FindDiscountPrice pulls the numbers out of this
        /// text, so any other digits added to it would be rewritten as well.
        /// </summary>
        public string FindPrice(string _product)
        {
            switch (_product)
            {
                case "xsolla_playerSubscription":
                    return "$4.99USD/Month after trial";
                case "xsolla_playerSubscription_yearly":
                    return "$49.99USD/Year after trial";
                case "xsolla_gmSubscription":
                    return "$14.99USD/Month after trial";
                case "xsolla_gmSubscription_yearly":
                    return "$149.99USD/Year after trial";
                case "xsolla_gmPartySubscription":
                    return "$24.99USD/Month after trial";
                case "xsolla_gmPartySubscription_yearly":
                    return "$249.99USD/Year after trial";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only percentage discounts produce text; other types log a warning and return empty. For
        /// xsolla_gmSubscription with a 20 percent code, the result is "20% OFF with your promo
        /// code!", a newline, then "$11.99USD/Month after trial".
        /// </summary>
        public string FindDiscount(string _product)
        {
            DBPromoCode promoCode = promoCodes.Count > 0 ? promoCodes.Find(code => code.product == _product) : null;

            if (promoCode == null)
                return string.Empty;

            // The comparison is case-sensitive, so only the exact text Percentage qualifies.
            if(promoCode.discounttype == "Percentage")
            {
                return $"{promoCode.discount}% OFF with your promo code!\n{FindDiscountPrice(FindPrice(_product), promoCode.discount)}";
            }
            else
            {
                Debug.LogWarning($"StoreHandler: Discount type does not equal \"percentage\", should not be able to apply a non-percentage discount at this time.");
                return string.Empty;
            }
        }

        private string FindDiscountPrice(string _initialString, float _discount)
        {
            // Takes the first number in the text. An empty price, which FindPrice returns for
            // unknown products, gives an empty match, and float.Parse then throws.
            string priceInFullNumber = Regex.Match(_initialString, @"\d+(\.\d+)?").ToString();
            float numberValue = float.Parse(priceInFullNumber, CultureInfo.InvariantCulture);
            // For a 20 percent discount this gives 0.8, so 14.99 becomes 11.992.
            float discountPercent = (100 - _discount) / 100;
            numberValue *= discountPercent;
            // Replace rewrites every number in the text with the same discounted value, and N2
            // rounds it to two decimals with thousands separators, so 11.992 becomes 11.99.
            return Regex.Replace(_initialString, @"\d+(\.\d+)?", numberValue.ToString("N2", CultureInfo.InvariantCulture));
        }
    }
}
