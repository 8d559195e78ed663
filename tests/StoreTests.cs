using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BugsnagUnity;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using Firebase.Auth;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Wellatec.Ardent.CK.IAP;
using Wellatec.Core.UI.ViewModels;
using Wellatec.Core.UserData;
using Wellatec.Core.Utils;
using Xunit;

/// <summary>Subscriptions and the store: entitlement flags from the user row, owned packs, the store window with its
/// plans, promo codes, purchase and manage, and the creation kit's subscription window. The billing stand-in answers
/// unpaid: a purchase reaches the user's rows only through the test's own SQL, as the billing service's would.</summary>
public class StoreTests : ClientTest
{
    public StoreTests(BackendFixture _backend) : base(_backend)
    {
        // The menu's sign-in screen signs out any user at its start: the test's user signs in after it.
        RunUntil(() => scene.login != null && FirebaseFriends.auth != null);
        EngineLoop.RunFrames(2);
    }

    private static bool Logged(string _text) { lock (EngineLoop.log) return EngineLoop.log.Any(_line => _line.message.Contains(_text)); }

    private T[] Windows<T>() where T : Component { return scene.interfaceFactory.GetComponentsInChildren<T>(); }

    private DialogueBoxVM Dialogue { get { return Windows<DialogueBoxVM>().LastOrDefault(); } }

    /// <summary>A signed-in user whose "User" row has the given subscription columns; the app's current user is read
    /// from that row.</summary>
    private string SignIn(string _status, string _type = null, string _period = null)
    {
        FirebaseUser user = Run(() => FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync("gm@example.com", "secret1"));
        Rows("insert into \"User\" (\"user\", accounttype, subscriptionstatus, subscriptiontype, subscriptionperiod, email, wallet) values ($1, 'User', $2, $3, $4, $5, 0)",
            user.UserId, _status, _type, _period, user.Email);
        Run(async () => AppManager.Instance.SetCurrentUser(await UserDataAccessor.PullUserData(user.UserId)));
        return user.UserId;
    }

    private static void SetUserRow(string _uid, string _status, string _type, string _period)
    {
        Rows("update \"User\" set subscriptionstatus = $2, subscriptiontype = $3, subscriptionperiod = $4 where \"user\" = $1", _uid, _status, _type, _period);
    }

    private static string Date(double _days) { return DateTime.UtcNow.AddDays(_days).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture); }

    [Fact]
    public void EntitlementFlagsFollowTheUserRow()
    {
        AppManager app = AppManager.Instance;
        string uid = SignIn("3", null, "2031-01-15T08:00:00.250");
        Run(() => app.InitUserSubscriptionHandler());
        Assert.True(app.hasGmPartySub && app.hasGmSub && app.hasPlayerSub);
        Assert.Equal("2031-01-15T08:00:00.250", app.SubscriptionRenewDateTime);
        Assert.False(app.userSubscriptionHandler.isMonthlySubscription);

        // The type column wins over the status; a downgrade clears the higher tiers; a renewal within 30 days is monthly.
        SetUserRow(uid, "3", "Player", Date(10));
        Run(() => app.userSubscriptionHandler.UpdateUserData());
        Assert.Equal("Player", app.currentUser.SubscriptionType());
        Assert.False(app.hasGmPartySub || app.hasGmSub);
        Assert.True(app.hasPlayerSub && app.userSubscriptionHandler.isMonthlySubscription);

        // A period that does not parse is reported; the type alone still gives the roles.
        SetUserRow(uid, "2", null, "next month");
        Run(() => app.userSubscriptionHandler.UpdateUserData());
        Assert.Contains("next month", Assert.Single(Bugsnag.notified).Message);
        Assert.True(app.hasGmSub && app.hasPlayerSub && !app.hasGmPartySub);

        // A status the client does not know gives nothing.
        SetUserRow(uid, "7", null, null);
        Run(() => app.userSubscriptionHandler.UpdateUserData());
        Assert.False(app.hasGmPartySub || app.hasGmSub || app.hasPlayerSub);
        Assert.Null(app.SubscriptionRenewDateTime);

        // Signed out: the check only logs.
        SetUserRow(uid, "3", null, null);
        Do(app.ClearUserDetails);
        Run(() => app.userSubscriptionHandler.CheckUserSubscription());
        Assert.True(Logged("currentUser is null"));
        Assert.False(app.hasGmPartySub || app.hasGmSub || app.hasPlayerSub);
    }

    [Fact]
    public void OwnedPacksAreTheUsersBoughtPacksAndTheFreeOnes()
    {
        string uid = SignIn("0");
        foreach (object[] product in new[] { new object[] { "pack_forest", false, null }, new object[] { "pack_cave", false, null },
            new object[] { "pack_tavern", true, null }, new object[] { "pack_castle", true, Date(30).Replace('T', ' ') } })
        {
            Rows("insert into product (product, name, productcategory, isfree, date) values ($1, $1, 'Pack', $2, $3)", product);
        }
        // The user's purchase (a pack and a subscription), a purchase with no product rows, and another user's purchase.
        Rows("insert into transaction (transaction, \"user\") values ($1, $2), ($3, $2), ('other1', 'other')", uid + "1", uid, uid + "2");
        Rows("insert into productinstancetransaction values ('i1', 'pack_forest', $1), ('i2', 'apple_gmSubscription', $1), ('i3', 'pack_cave', 'other1')", uid + "1");

        PackOwnershipHandler packs = new PackOwnershipHandler();
        Run(() => packs.FindOwnedPacks());
        Assert.Equal(new[] { "pack_forest", "pack_tavern" }, packs.ownedPacks);

        // A session whose encounters use owned packs only, then one more encounter from a pack the user lacks.
        string campaign = uid + "10";
        Rows("insert into campaign (campaign) values ($1)", campaign);
        Rows("insert into sessionisincampaign (session, campaign) values ('s1', $1)", campaign);
        Rows("insert into campaignincludesencounter (campaign, encounter, product) values ($1, 'e1', 'pack_forest'), ($1, 'e2', 'pack_tavern'), ($1, 'e3', 'pack_cave')", campaign);
        Rows("insert into encounterinsession (campaign1, campaign2, encounter, session) values ($1, $1, 'e1', 's1'), ($1, $1, 'e2', 's1')", campaign);
        Assert.False(Run(() => packs.SessionContainsUncollectedPacks("s1", campaign)));
        Rows("insert into encounterinsession (campaign1, campaign2, encounter, session) values ($1, $1, 'e3', 's1')", campaign);
        Assert.True(Run(() => packs.SessionContainsUncollectedPacks("s1", campaign)));
    }

    /// <summary>The creation kit as the sign-in leaves it: the flags set from the user row, then the scene loaded.</summary>
    private void OpenCreationKit()
    {
        Run(() => AppManager.Instance.InitUserSubscriptionHandler());
        Do(() => scene.Load("GMCreationKit"));
        RunUntil(() => scene.subscriptionWindow.purchaseButtonText != null || scene.subscriptionWindow.subscriptionInfoText != null);
    }

    [Fact]
    public void SubscriptionWindowShowsTheGmSubscriptionAndItsStore()
    {
        // A GM subscriber: the newest live purchase (by the ticks in its transaction id) was made through Xsolla.
        string uid = SignIn("2", null, "2031-01-15T08:00:00");
        Rows("insert into subscriptionpurchase (\"user\", transaction, store, subscriptionstatus) values ($1, $2, 'appstore', '2'), ($1, $3, 'xsolla', '2'), ($1, $4, 'googleplay', '0'), ('other', $5, 'googleplay', '2')",
            uid, uid + "637000000000000000", uid + "638000000000000000", uid + "639000000000000000", "other639000000000000000");
        // The store window reads the same purchase: the subscription shown, no purchase, Manage on Xsolla.
        StoreVM store = OpenStore();
        Assert.Equal("<b>Subscription: </b>GM", store.userSubscriptionText);
        RunUntil(() => store.manageButtonLink == "xsolla");
        Assert.False(store.purchaseButtonInteractable);
        Do(store.OnCloseButtonPressed);
        Assert.Equal("Manage", scene.subscriptionWindow.purchaseButtonText);
        Assert.Equal("Renews on: \n2031-01-15", scene.subscriptionWindow.iosSubscriptionRenewDateText);
        Assert.True(scene.subscriptionWindow.purchaseButtonVisible);
        Assert.False(scene.subscriptionWindow.alertIconVisible);
        Do(scene.subscriptionPurchaseButton.onClick.Invoke);
        Assert.True(Logged("XsollaModel: Opening the subscription management page."));

        // The subscription lapses (the billing service's change to the row): the next visit offers the purchase, which
        // opens the Pay Station and changes nothing.
        SceneManager.loadedScenes.Remove("GMCreationKit");
        EngineLoop.RunFrames(2);
        SetUserRow(uid, "0", null, null);
        Run(() => AppManager.Instance.userSubscriptionHandler.UpdateUserData());
        OpenCreationKit();
        Assert.Equal("Purchase", scene.subscriptionWindow.purchaseButtonText);
        Assert.StartsWith("You currently do not have a GM subscription", scene.subscriptionWindow.subscriptionInfoText);
        Assert.True(scene.subscriptionWindow.alertIconVisible && scene.subscriptionWindow.purchaseButtonVisible);
        Do(scene.subscriptionPurchaseButton.onClick.Invoke);
        Assert.Equal("https://secure.xsolla.com/paystation3/", Application.lastOpenedURL);
        EngineLoop.RunFrames(5);
        Assert.False(AppManager.Instance.hasGmSub);
        Assert.Equal("0", Rows("select subscriptionstatus from \"User\" where \"user\" = $1", uid)[0][0]);
    }

    /// <summary>The store's products: three plans with monthly and yearly products, a currency, a plan without its yearly
    /// twin, an unreleased plan and a pack; then the store window opened from the creation kit's store button.</summary>
    private StoreVM OpenStore()
    {
        foreach (string[] plan in new[] { new[] { "player", "Player Subscription" }, new[] { "gm", "GM Subscription" }, new[] { "gmParty", "GM Party Subscription" } })
        {
            Rows("insert into product (product, name, productcategory, description) values ($1, $2, 'Subscription', 'Monthly'), ($1 || '_yearly', $2, 'Subscription', 'Yearly')", "xsolla_" + plan[0] + "Subscription", plan[1]);
        }
        Rows("insert into product (product, name, productcategory, date) values ('sparks_100', '100 Sparks', 'Currency', null), ('xsolla_trialSubscription', 'Trial', 'Subscription', null), "
            + "('xsolla_newSubscription', 'New', 'Subscription', $1), ('xsolla_newSubscription_yearly', 'New', 'Subscription', $1), ('pack_forest', 'Forest', 'Pack', null)", Date(30).Replace('T', ' '));
        OpenCreationKit();
        return PressStoreButton();
    }

    private StoreVM PressStoreButton()
    {
        Do(scene.storeButton.onClick.Invoke);
        RunUntil(() => Windows<StoreVM>().Length == 1 && Windows<StoreVM>()[0].productElements.Count > 0 && Windows<LoadingVM>().Length == 0);
        return Windows<StoreVM>()[0];
    }

    [Fact]
    public void StoreListsThePlansAndAppliesPromoCodes()
    {
        SignIn("0");
        StoreVM store = OpenStore();
        Assert.Equal(new[] { "Player Subscription", "GM Subscription", "GM Party Subscription" }, store.productElements.Select(_element => _element.productName));
        Assert.True(store.productElements[0].isPlayerSubscription && store.productElements[2].isGMPartySubscription);
        Assert.False(store.purchaseButtonInteractable);
        Assert.True(store.defaultPanelTextVisible);
        Assert.Equal("<b>Subscription: </b>None", store.userSubscriptionText);

        // Choosing a plan: the monthly or yearly product of the row, with its price.
        SubscriptionProductElementVM gm = store.productElements[1];
        Do(gm.OnYearlyPlanSelected);
        Assert.Equal("xsolla_gmSubscription_yearly", store.currentlySelectedProduct.product);
        Assert.True(gm.yearlyPlanSelected && !gm.monthlyPlanSelected && store.purchaseButtonInteractable);
        Assert.Equal("$149.99USD/Year after trial", store.productPrice);
        Do(gm.OnMonthlyPlanSelected);
        Assert.True(gm.monthlyPlanSelected && !gm.yearlyPlanSelected);
        Assert.Equal("$14.99USD/Month after trial", store.productPrice);
        Assert.Equal("Monthly", store.productDescription);

        // Promo codes: an unknown and an expired code are refused; a valid one names its product and clears the choice.
        Rows("insert into promocodehasproduct values ('SPRING20', 'xsolla_gmSubscription_yearly', $1, $2, 20, 'Percentage', 'promoPlan'), "
            + "('OLD10', 'xsolla_gmSubscription', $1, $1, 10, 'Percentage', null), ('FLAT5', 'xsolla_gmSubscription', $1, null, 5, 'Fixed', null), "
            + "('FLAT5', 'xsolla_playerSubscription', $1, null, 5, 'Fixed', null)", Date(-10), Date(10));
        foreach (string code in new[] { "NOPE", "OLD10" })
        {
            Do(() => store.promoCodeInputText = code);
            Run(() => store.OnPromoCodeApplyButtonPressed());
            Assert.True(Dialogue.isErrorPopup);
            Assert.Equal(code + " is not a valid promo code. Please check your code and try again.", Dialogue.bodyText);
            Assert.Equal("", store.productDiscount);
            Do(Dialogue.OnConfirmButtonPressed);
            EngineLoop.RunFrames(1);
        }
        Do(() => store.promoCodeInputText = "SPRING20");
        Run(() => store.OnPromoCodeApplyButtonPressed());
        Assert.Equal("Successfully applied promo code!", Dialogue.headerText);
        Assert.EndsWith("\n\nGM Subscription (Yearly)", Dialogue.bodyText);
        Assert.Null(store.currentlySelectedProduct);
        Assert.Equal("", store.promoCodeInputText);
        Do(gm.OnYearlyPlanSelected);
        Assert.Equal("20% OFF with your promo code!\n$119.99USD/Year after trial", store.productDiscount);
        Do(gm.OnMonthlyPlanSelected);
        Assert.Equal("", store.productDiscount);

        // A code for several products (open-ended) replaces the last one; only percentage discounts are shown.
        Do(() => store.promoCodeInputText = "FLAT5");
        Run(() => store.OnPromoCodeApplyButtonPressed());
        Assert.EndsWith("a discount on multiple products! Please select a product in order to see your discount.", Dialogue.bodyText);
        Do(gm.OnYearlyPlanSelected);
        Assert.Equal("", store.productDiscount);
        Do(gm.OnMonthlyPlanSelected);
        Assert.Equal("", store.productDiscount);
        Assert.True(Logged("Discount type does not equal"));
    }

    private string LastXsollaJson()
    {
        lock (EngineLoop.log) return EngineLoop.log.Last(_line => _line.message.StartsWith("StoreHandler: Opening Xsolla")).message;
    }

    /// <summary>The app loses focus to the browser and gets it back; the store checks the user's row again.</summary>
    private void ReturnFromBrowser()
    {
        EngineLoop.SendApplicationFocus(false);
        EngineLoop.SendApplicationFocus(true);
        Assert.Single(Windows<LoadingVM>());
        RunUntil(() => Windows<LoadingVM>().Length == 0);
    }

    [Fact]
    public void PurchaseOpensThePayStationAndTheStandInAnswersUnpaid()
    {
        string uid = SignIn("0");
        StoreVM store = OpenStore();
        SubscriptionProductElementVM gm = store.productElements[1];
        Do(gm.OnMonthlyPlanSelected);
        Do(store.OnPurchaseButtonPressed);
        RunUntil(() => Application.lastOpenedURL != null);
        string url = Application.lastOpenedURL;
        Assert.Matches("^https://secure.xsolla.com/paystation3/\\?access_token=[0-9a-f]{32}$", url);
        Assert.Contains("{\"user\":{\"id\":{\"value\":\"" + uid + "\"}", LastXsollaJson());
        Assert.EndsWith("\"purchase\":{\"subscription\":{\"plan_id\":\"KGAYqhWd\"}}}", LastXsollaJson());

        // Back from the Pay Station with nothing paid: no purchase, the row and the flags unchanged.
        ReturnFromBrowser();
        Assert.DoesNotContain(Windows<DialogueBoxVM>(), _dialogue => _dialogue.headerText == "Purchase Complete!");
        Assert.Equal("<b>Subscription: </b>None", store.userSubscriptionText);
        Assert.False(AppManager.Instance.hasGmSub);
        Assert.Equal("0", Rows("select subscriptionstatus from \"User\" where \"user\" = $1", uid)[0][0]);

        // A promo code applied meanwhile clears the choice; coming back then closes the loading screen all the same.
        Rows("insert into promocodehasproduct values ('SPRING20', 'xsolla_gmSubscription_yearly', $1, null, 20, 'Percentage', 'promoPlan')", Date(-1));
        Do(() => store.promoCodeInputText = "SPRING20");
        Run(() => store.OnPromoCodeApplyButtonPressed());
        Do(Dialogue.OnConfirmButtonPressed);
        ReturnFromBrowser();

        // The promo's plan is bought; the billing service records it in the user's rows (the test's own call).
        Do(gm.OnYearlyPlanSelected);
        Do(store.OnPurchaseButtonPressed);
        RunUntil(() => Application.lastOpenedURL != url);
        Assert.EndsWith("\"plan_id\":\"promoPlan\"}}}", LastXsollaJson());
        Rows("update \"User\" set subscriptionstatus = '2', subscriptionperiod = $2 where \"user\" = $1", uid, Date(365));
        Rows("insert into subscriptionpurchase (\"user\", transaction, store, subscriptionstatus) values ($1, $2, 'xsolla', '2')", uid, uid + DateTime.UtcNow.Ticks);
        List<string> raised = new List<string>();
        store.PropertyChanged += (_sender, _e) => raised.Add(_e.PropertyName);
        ReturnFromBrowser();
        Assert.Equal("You have successfully bought a GM Subscription!", Dialogue.bodyText);
        Assert.Equal("<b>Subscription: </b>GM", store.userSubscriptionText);
        RunUntil(() => store.manageButtonLink == "xsolla");
        Assert.False(store.purchaseButtonInteractable);
        Assert.Contains("purchaseButtonInteractable", raised);
        EngineLoop.SendApplicationFocus(true);
        Assert.Empty(Windows<LoadingVM>());

        // Manage: the Pay Station without a plan; a Google Play subscription is managed on Google's page.
        url = Application.lastOpenedURL;
        Do(store.OnManageButtonPressed);
        RunUntil(() => Application.lastOpenedURL != url);
        Assert.DoesNotContain("purchase", LastXsollaJson());
        Rows("insert into subscriptionpurchase (\"user\", transaction, store, subscriptionstatus) values ($1, $2, 'googleplay', '2')", uid, uid + (DateTime.UtcNow.Ticks + 1));
        Do(store.OnCloseButtonPressed);
        store = PressStoreButton();
        Do(store.OnManageButtonPressed);
        Assert.Equal("https://myaccount.google.com/subscriptions", Application.lastOpenedURL);
    }
}
