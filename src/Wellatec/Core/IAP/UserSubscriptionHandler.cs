/*
 * Turns the current user's stored subscription data into AppManager role flags.
 * CheckUserSubscription requires AppManager.currentUser. For any subscription type other than
 * "None", it parses subscriptionperiod to decide whether the subscription is monthly, then assigns
 * the GMParty, GM and Player flags and copies the renewal timestamp. UpdateUserData first
 * refreshes the user record through UserDataAccessor and then runs the same check, so the flags
 * follow the fresh data.
 */
using BugsnagUnity;
using System;
using System.Threading.Tasks;
using UnityEngine;
using Evleren.Core;
using Wellatec.Core.Utils;

namespace Wellatec.Core.IAP
{
    public class UserSubscriptionHandler
    {
        private const string GmPartySubCode = "GMParty";
        private const string GmSubCode = "GM";
        private const string PlayerSubCode = "Player";
        private const string NoSubCode = "None";

        /// <summary>
        /// Only updated when subscriptionperiod parses. Otherwise it keeps its previous value,
        /// starting at false.
        /// </summary>
        public bool isMonthlySubscription { get; private set; } = false;
        public string purchasedSubscriptionStore { get; private set; } 

        private AppManager m_appManager;

        /// <summary>
        /// When true, AssignUserRoles clears all three role flags and returns early without copying
        /// the renewal date.
        /// </summary>
        private bool m_forceNoSub = false;

        public UserSubscriptionHandler(AppManager _appManager)
        {
            m_appManager = _appManager ?? throw new ArgumentNullException(nameof(_appManager));
        }

        /// <summary>
        /// Checks the current user's subscription type and assigns those roles, if any.
        /// </summary>
        public async Task CheckUserSubscription()
        {
            // Without a current user there is nothing to read, so the role flags are left exactly
            // as they were.
            if(m_appManager.currentUser == null)
            {
                Debug.LogError("UserSubscriptionHandler: Something has gone wrong and currentUser is null.");
                return;
            }
            // Dev notice: It seems backwards, but the current user's subscription is not NoSubCode
            if (m_appManager.currentUser.SubscriptionType() != NoSubCode)
            {
                // Only the monthly flag depends on this call. Role assignment below runs whether
                // or not the date parses.
                await FindIfPastRenewalDate();
            }
            else
            {
                Debug.Log($"UserSubscriptionHandler: User {m_appManager.currentUser.user} does not have a current subscription.");
            }
            // Runs for every non-null user, so a "None" type clears all three role flags.
            AssignUserRoles(m_appManager.currentUser.SubscriptionType());
        }

        private async Task FindIfPastRenewalDate()
        {
            string subscriptionPeriod = m_appManager.currentUser.subscriptionperiod;
            if (string.IsNullOrEmpty(subscriptionPeriod))
            {
                Debug.Log("UserSubscriptionHandler: No subscription period found, cannot parse the information.");
                return;
            }

            // Everything from the first dot on is dropped. A value like yyyy-MM-ddTHH:mm:ss.fff
            // becomes yyyy-MM-ddTHH:mm:ss, which the exact format below requires.
            if (subscriptionPeriod.Contains("."))
            {
                subscriptionPeriod = subscriptionPeriod.Split('.')[0];
            }

            // The separators are quoted literals and the provider is null, meaning the current
            // culture. Any leftover suffix, such as a time zone, makes parsing fail.
            if (DateTime.TryParseExact(subscriptionPeriod, "yyyy'-'MM'-'ddTHH':'mm':'ss", null, System.Globalization.DateTimeStyles.None, out DateTime purchasedSubDate))
            {
                Debug.Log($"{nameof(UserSubscriptionHandler)}: Current - {DateTime.UtcNow}, Renew - {purchasedSubDate}");
                SetSubscriptionDurationType(purchasedSubDate);
            }
            else
            {
                // A parse failure is both logged and sent to Bugsnag, and isMonthlySubscription is
                // left unchanged.
                Debug.Log($"UserSubscriptionHandler: The provided subscriptionPeriod DateTime cannot be parsed: { subscriptionPeriod ?? "Null"}");
                Bugsnag.Notify(new Exception($"UserSubscriptionHandler: The provided subscriptionPeriod DateTime cannot be parsed: {subscriptionPeriod ?? "Null"}"));
            }
        }

        private void SetSubscriptionDurationType(DateTime _subRenewDate)
        {
            // The subscription counts as monthly when it renews within the next 30 days. For
            // example, a renewal 20 days away gives true, while one 200 days away gives false.
            if(DateTime.UtcNow.AddDays(30) > _subRenewDate)
            {
                isMonthlySubscription = true;
            }
            else
            {
                isMonthlySubscription = false;
            }
        }

        /// <summary>
        /// Assign roles via our AppManager that prompts a UI change.
        /// </summary>
        /// <param name="_userSubscription">Subscription type.</param>
        private void AssignUserRoles(string _userSubscription)
        {
            if (m_forceNoSub == true)
            {
                Debug.Log($"{nameof(UserSubscriptionHandler)}: Something has occurred and we need to restrict user's access to no subscription status.");
                m_appManager.hasGmPartySub = false;
                m_appManager.hasGmSub = false;
                m_appManager.hasPlayerSub = false;
                return;
            }
            
            // The roles nest: GMParty grants all three flags, GM grants GM and Player, and Player
            // grants only Player. Any other code, including "None", grants none.
            m_appManager.hasGmPartySub = _userSubscription == GmPartySubCode;
            m_appManager.hasGmSub = (_userSubscription == GmPartySubCode || _userSubscription == GmSubCode);
            m_appManager.hasPlayerSub = (_userSubscription == GmPartySubCode || _userSubscription == GmSubCode || _userSubscription == PlayerSubCode);
            // This is the string that SubscriptionWindowViewModel later parses for its renewal
            // text.
            m_appManager.SubscriptionRenewDateTime = m_appManager.currentUser.subscriptionperiod;
            Debug.Log($"{nameof(UserSubscriptionHandler)}: After assigning roles... GMParty = {m_appManager.hasGmPartySub}, GM = {m_appManager.hasGmSub}, Player = {m_appManager.hasPlayerSub}");
        }

        public async Task UpdateUserData()
        {
            // The refreshed record is stored on AppManager first, so the subscription check reads
            // the new data.
            await UserDataAccessor.PullAndValidateUserData(m_appManager.currentUserId);
            await CheckUserSubscription();
        }
    }
}
