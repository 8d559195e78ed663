/*
 * Records user actions as analytics events, sending each one to up to three destinations: a
 * Facebook hook, Firebase Analytics and a PostgreSQL table reached through PostgreSQLAccessor.
 * Each public Log method first asks CanSendAnaltyic. Most of them then copy the fields they need
 * from their argument into a DB…Event object, call the Facebook wrapper, call the Firebase
 * wrapper, and finally post the event object through
 * PostgreSQLAccessor.Instance.PostAnalyticsData. Apart from the button-press one, the Firebase
 * wrappers build their Parameter arrays from the original arguments, not from the event object, so
 * the Firebase and Postgres records are filled side by side and a field added to one is not added
 * to the other. The class keeps no state beyond its constant event names, and it enforces no order
 * between the public calls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Wellatec.Core.Analytics.DataTypes;
using Firebase.Analytics;
using Firebase.Auth;
using Evleren.Core;
using Evleren.Core.Postgres;
using Evleren.Core.Postgres.Datatypes;
using UnityEngine;

namespace Wellatec.Core.Analytics {
	/// <summary>
	/// Every member is static, so callers use the class name directly and there are no instances
	/// that carry data.
	/// </summary>
	public class AnalyticsAccessor {
		#region Firebase Event Names
		/// <summary>
		/// Custom event names handed to FirebaseAnalytics.LogEvent by the Firebase wrappers.
		/// Renaming one makes new events arrive under the new name, while earlier events stay under
		/// the old one.
		/// </summary>
		const string AccountCreated = "ardent_accountcreated";
		const string FirstLogin = "ardent_firstLogin";
		const string JoinedCampaign = "ardent_joinedCampaign";
		const string LoadedSessionAsPlayer = "ardent_loadedSessionPlayer";
		const string LoadedSessionAsGM = "ardent_loadedSessionGM";
		const string LoadedSessionAsSpectator = "ardent_loadedSessionSpectator";
		const string LeftSession = "ardent_leftSession";
		const string CharacterCreated = "ardent_characterCreated";
		const string CharacterSaved = "ardent_characterSaved";
		const string CampaignCopied = "ardent_campaignCopied";
		const string TutorialBegin = "ardent_beginTutorial";
		const string TutorialComplete = "ardent_completeTutorial";
		const string StoreOpened = "ardent_storeOpened";
		const string ViewStoreList = "ardent_viewStoreList";
		const string ViewStoreItem = "ardent_viewStoreItem";
		const string SelectStoreItem = "ardent_selectStoreItem";
		const string PurchasedSubscription = "ardent_purchasedSubscription";
		const string PurchasedSparks = "ardent_purchasedSparks";
		const string GainVirtualCurrency = "ardent_gainVirtualCurrency";
		const string SpendVirtualCurrency = "ardent_spendVirtualCurrency";
		const string OpenedDynamicLink = "ardent_openedDynamicLink";
		const string OpenedNewsDeepLink = "ardent_openedNewsDeepLink";
		const string EmptySpacePressed = "ardent_emptySpacePressed";
		#endregion
		/// <summary>
		/// This is being used to log errors from ARDAlert.
		/// MOST OF THESE EVENT WILL BE LOGGED BY UICONTROLLER!!
		/// Don't log generic ARD Alert from here.
		/// </summary>
		public static void LogButtonPress (DBButtonPressEvent _buttonPressEvent, string _eventName) {
			// The guard runs before any work, so dev, editor and debug runs build no event objects
			// and reach no destination. The same guard opens every public Log method in this
			// class.
			if (CanSendAnaltyic() == false)
				return;

			// This function is called at the same time which is why it isn't async.
			FacebookButtonPress(_eventName, _buttonPressEvent);
			// Here Firebase gets the caller's _eventName as the event name rather than one of the
			// constants, and Postgres receives the very object that was passed in.
			FirebaseButtonPress (_eventName, _buttonPressEvent);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBButtonPressEvent> (_buttonPressEvent);
		}

		/// <summary>
		/// Goes only to Postgres. No Facebook or Firebase call is made, so empty-space presses are
		/// recorded only in the database table.
		/// </summary>
		public static void LogEmptySpacePress(DBEmptySpacePressEvent _emptySpacePressEvent) {
			if (CanSendAnaltyic() == false)
				return;

			PostgreSQLAccessor.Instance.PostAnalyticsData<DBEmptySpacePressEvent> (_emptySpacePressEvent);
		}

		/// <summary>
		/// _user must be non-null because its properties are read with no check. The id, email,
		/// display name and provider id are copied into the Postgres event.
		/// </summary>
		public static void LogAccountCreated (FirebaseUser _user) {
			if (CanSendAnaltyic() == false)
				return;

			DBAccountCreatedEvent asyncEvent = new DBAccountCreatedEvent ();
			asyncEvent.firebaseid = _user.UserId;
			asyncEvent.email = _user.Email;
			asyncEvent.displayname = _user.DisplayName;
			asyncEvent.loginsource = _user.ProviderId;
			// Local time, cut to the minute: a clock reading of 14:05:59 is stored as 14:05.
			// FirebaseAccountCreated reads DateTime.Now again on its own, so the two records can
			// show different minutes when a minute boundary falls between the calls.
			asyncEvent.datecreated = DateTime.Now.ToString ("yyyy-MM-dd HH:mm");

			FacebookAccountCreated(_user);
			FirebaseAccountCreated (_user);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBAccountCreatedEvent> (asyncEvent);
		}

		public static void LogUserLoggedIn (FirebaseUser _user) {
			if (CanSendAnaltyic() == false)
				return;

			// Unlike account creation, no timestamp is set here. The Firebase side logs under
			// Firebase's built-in login event, not a custom name.
			DBUserLoggedInEvent asyncEvent = new DBUserLoggedInEvent ();
			asyncEvent.firebaseid = _user.UserId;
			asyncEvent.email = _user.Email;
			asyncEvent.displayname = _user.DisplayName;
			asyncEvent.loginsource = _user.ProviderId;

			FacebookUserLoggedIn(_user);
			FirebaseUserLoggedIn (_user);
			PostgreSQLAccessor.Instance.PostAnalyticsData <DBUserLoggedInEvent> (asyncEvent);
		}

		// Called by UserDataAccessor.UpdateUserData when it creates the row of a user on first login.
		public static void LogFirstLogin (DBUser _user) {
			if (CanSendAnaltyic() == false)
				return;

			// Reads a database user row, not a FirebaseUser. The id comes from the row's user
			// field and the name from visibleaccountname, and no login source is recorded for this
			// event.
			DBUserFirstLoginEvent asyncEvent = new DBUserFirstLoginEvent ();
			asyncEvent.firebaseid = _user.user;
			asyncEvent.email = _user.email;
			asyncEvent.displayname = _user.visibleaccountname;
			// Same minute-precision local format as datecreated above.
			asyncEvent.dateloggedin = DateTime.Now.ToString ("yyyy-MM-dd HH:mm");

			FacebookFirstLogin(_user);
			FirebaseUserFirstLogin (_user);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBUserFirstLoginEvent> (asyncEvent);
		}

		// JoinedSession aka JoinedCampaign. I deliberatedly screwed the naming convention. see CampaignManager.JoinSession for more info.
		public static void LogJoinedCampaign (string _campaignID, string _campaignJoinCode) {
			if (CanSendAnaltyic() == false)
				return;

			// The campaign id and join code are passed unchanged to all three destinations. No
			// lookup or check is made.
			DBJoinedCampaignEvent asyncEvent = new DBJoinedCampaignEvent ();
			asyncEvent.campaignid = _campaignID;
			asyncEvent.campaignjoincode = _campaignJoinCode;

			FacebookJoinedCampaign(_campaignID, _campaignJoinCode);
			FirebaseJoinedCampaign (_campaignID, _campaignJoinCode);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBJoinedCampaignEvent> (asyncEvent);
		}

		/// <summary>
		/// The three session-load methods differ by role. Player records id and name, GM adds
		/// creation time and the premium-asset flag, and spectator adds the short code it joined
		/// with.
		/// </summary>
		public static void LogLoadedSessionPlayer (DBSession _session) {
			if (CanSendAnaltyic () == false)
				return;

			DBLoadedSessionPlayerEvent asyncEvent = new DBLoadedSessionPlayerEvent ();
			asyncEvent.sessionid = _session.session;
			asyncEvent.sessionname = _session.sessionname;

			FacebookLoadedSessionPlayer(_session);
			FirebaseLoadedSessionPlayer (_session);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBLoadedSessionPlayerEvent> (asyncEvent);
		}
		public static void LogLoadedSessionGM (DBSession _session) {
			if (CanSendAnaltyic() == false)
				return;

			DBLoadedSessionGMEvent asyncEvent = new DBLoadedSessionGMEvent ();
			asyncEvent.sessionid = _session.session;
			asyncEvent.sessionname = _session.sessionname;
			asyncEvent.sessioncreationtime = _session.date;
			// Stored in its string form so the column receives text. The Firebase wrapper converts
			// the same value in the same way.
			asyncEvent.containspremiumassets = _session.containssubscriptionassets.ToString();

			FacebookLoadedSessionGM(_session);
			FirebaseLoadedSessionGM (_session);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBLoadedSessionGMEvent> (asyncEvent);
		}
		public static void LogLoadedSessionSpectator (DBSession _session, string _shortcode) {
			if (CanSendAnaltyic() == false)
				return;

			// _shortcode is not read from the session object. The caller supplies it, and it is
			// stored as given.
			DBLoadedSessionSpectatorEvent asyncEvent = new DBLoadedSessionSpectatorEvent ();
			asyncEvent.sessionid = _session.session;
			asyncEvent.sessionname = _session.sessionname;
			asyncEvent.sessionspectatorcode = _shortcode;

			FacebookLoadedSessionSpectator(_session, _shortcode);
			FirebaseLoadedSessionSpectator (_session, _shortcode);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBLoadedSessionSpectatorEvent> (asyncEvent);
		}

		public static void LogLeftSession (string _sessionID) {
			if (CanSendAnaltyic () == false)
				return;

			// Only the id string is needed, so a caller can log a departure after its session
			// object is gone.
			DBLeftSessionEvent asyncEvent = new DBLeftSessionEvent ();
			asyncEvent.sessionid = _sessionID;

			FacebookLeftSession(_sessionID);
			FirebaseLeftSession (_sessionID);

			PostgreSQLAccessor.Instance.PostAnalyticsData<DBLeftSessionEvent> (asyncEvent);
		}

		public static void LogCharacterCreated (PlayerCharacter _character) {
			if (CanSendAnaltyic () == false)
				return;

			// Owner, name and prefab name identify the character. Saved events below carry the
			// same fields plus the skin tone.
			DBCharacterCreatedEvent asyncEvent = new DBCharacterCreatedEvent ();
			asyncEvent.charownerid = _character.characterOwner;
			asyncEvent.charname = _character.characterName;
			asyncEvent.charmodel = _character.prefabName;

			FacebookCharacterCreated(_character);
			FirebaseCharacterCreated (_character);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBCharacterCreatedEvent> (asyncEvent);
		}

		public static void LogCharacterSaved (PlayerCharacter _character) {
			if (CanSendAnaltyic () == false)
				return;

			DBCharacterSavedEvent asyncEvent = new DBCharacterSavedEvent ();
			asyncEvent.charownerid = _character.characterOwner;
			asyncEvent.charname = _character.characterName;
			asyncEvent.charmodel = _character.prefabName;
			// The skin tone is recorded on save only, not on creation.
			asyncEvent.charskintone = _character.skinToneHex;

			FacebookCharacterSaved(_character);
			FirebaseCharacterSaved (_character);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBCharacterSavedEvent> (asyncEvent);
		}

		public static void LogCampaignCopied (DBCampaignData _campaign, string _copiedCampaignID) {
			if (CanSendAnaltyic () == false)
				return;

			// Postgres gets both ids: _copiedCampaignID for the source and _campaign.campaign for
			// the new copy. The Firebase wrapper receives only _campaign, so Firebase sees just
			// the new campaign's id and name.
			DBCampaignCopiedEvent asyncEvent = new DBCampaignCopiedEvent ();
			asyncEvent.copiedcampaignid = _copiedCampaignID;
			asyncEvent.campaignname = _campaign.campaignname;
			asyncEvent.newcampaignid = _campaign.campaign;

			FacebookCampaignCopied(_campaign);
			FirebaseCampaignCopied (_campaign);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBCampaignCopiedEvent> (asyncEvent);
		}

		public static void LogStartTutorial (string _tutorial, bool isCarousel = false) {
			if (CanSendAnaltyic () == false)
				return;

			// isCarousel defaults to false, and bool.ToString stores it as "True" or "False". Only
			// Postgres gets this flag; Firebase receives the tutorial name alone.
			DBStartTutorialEvent asyncEvent = new DBStartTutorialEvent ();
			asyncEvent.tutorialname = _tutorial;
			asyncEvent.carouseltutorial = isCarousel.ToString();

			FacebookStartTutorial(_tutorial);
			FirebaseStartTutorial (_tutorial);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBStartTutorialEvent> (asyncEvent);
		}

		public static void LogTutorialComplete (string _tutorial) {
			if (CanSendAnaltyic () == false)
				return;

			// Pairs with LogStartTutorial through the same tutorial name, so start and completion
			// rows can be matched on tutorialname.
			DBTutorialCompletedEvent asyncEvent = new DBTutorialCompletedEvent ();
			asyncEvent.tutorialname = _tutorial;

			FacebookTutorialCompleted(_tutorial);
			FirebaseTutorialCompleted (_tutorial);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBTutorialCompletedEvent> (asyncEvent);
		}

		public static void LogStoreOpened () {
			if (CanSendAnaltyic () == false)
				return;

			// The Postgres event is posted with no fields set. Firebase receives only the event
			// name, with no platform parameter.
			FacebookStoreOpened();
			FirebaseStoreOpened ();
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBStoreOpenedEvent> (new DBStoreOpenedEvent());
		}

		public static void LogSpentVirtualCurrency (string _purchasedItem) {
			if (CanSendAnaltyic () == false)
				return;

			// _purchasedItem is stored as given. Firebase logs it under the SpendVirtualCurrency
			// name.
			DBSpentVirtualCurrencyEvent asyncEvent = new DBSpentVirtualCurrencyEvent ();
			asyncEvent.purchaseditem = _purchasedItem;
			FacebookSpentVirtualCurrency(_purchasedItem);
			FirebaseSpentVirtualCurrency (_purchasedItem);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBSpentVirtualCurrencyEvent> (asyncEvent);
		}

		public static void LogStoreItemSelected (string _itemID) {
			if (CanSendAnaltyic () == false)
				return;

			// _itemID goes to the selecteditem column and, in Firebase, to the "selectedItem"
			// parameter under SelectStoreItem.
			DBStoreItemSelectedEvent asyncEvent = new DBStoreItemSelectedEvent ();
			asyncEvent.selecteditem = _itemID;

			FacebookStoreItemSelected(_itemID);
			FirebaseStoreItemSelected (_itemID);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBStoreItemSelectedEvent> (asyncEvent);
		}

		public static void LogStoreListView (string _list) {
			if (CanSendAnaltyic () == false)
				return;

			// _list is the name of the list the user viewed. Firebase files it under
			// ViewStoreList.
			DBStoreListViewEvent asyncEvent = new DBStoreListViewEvent ();
			asyncEvent.viewedlist = _list;

			FacebookStoreListViews(_list);
			FirebaseStoreListViews (_list);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBStoreListViewEvent> (asyncEvent);
		}

		public static void LogPurchasedSubscription (string _subscription) {
			if (CanSendAnaltyic () == false)
				return;

			// Only the subscription identifier is recorded; no price or receipt is passed through
			// this path.
			DBPurchasedSubscriptionEvent asyncEvent = new DBPurchasedSubscriptionEvent ();
			asyncEvent.subscription = _subscription;

			FacebookPurchasedSubscription(_subscription);
			FirebasePurchasedSubscription (_subscription);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBPurchasedSubscriptionEvent> (asyncEvent);
		}

		public static void LogPurchasedSparks (string _sparksPack) {
			if (CanSendAnaltyic () == false)
				return;

			// The sparks pack identifier is the only field recorded for this purchase.
			DBPurchasedSparksEvent asyncEvent = new DBPurchasedSparksEvent ();
			asyncEvent.sparkspack = _sparksPack;

			FacebookPurchasedSparks(_sparksPack);
			FirebasePurchasedSparks (_sparksPack);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBPurchasedSparksEvent> (asyncEvent);
		}

		public static void LogOpenedDynamicLink (string _link) {
			if (CanSendAnaltyic () == false)
				return;

			// The full link string is stored as given, in Postgres and as Firebase's "openedLink"
			// parameter.
			DBOpenedDynamicLinkEvent asyncEvent = new DBOpenedDynamicLinkEvent ();
			asyncEvent.openedlink = _link;

			FacebookOpenedDynamicLink(_link);
			FirebaseOpenedDynamicLink (_link);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBOpenedDynamicLinkEvent> (asyncEvent);
		}

		public static void LogOpenedNewsDeepLink (string _link) {
			if (CanSendAnaltyic () == false)
				return;

			// Same shape as LogOpenedDynamicLink, but Firebase logs it under OpenedNewsDeepLink,
			// so the two kinds of link stay apart.
			DBOpenedNewsDeepLinkEvent asyncEvent = new DBOpenedNewsDeepLinkEvent ();
			asyncEvent.openedlink = _link;

			FacebookOpenedNewsDeepLink(_link);
			FirebaseOpenedNewsDeepLink (_link);
			PostgreSQLAccessor.Instance.PostAnalyticsData<DBOpenedNewsDeepLinkEvent> (asyncEvent);
		}

		#region FB wrapper functions
		static void FacebookButtonPress (string _eventName, DBButtonPressEvent _buttonPressEvent) { }
		static void FacebookAccountCreated (FirebaseUser _user) { }
		static void FacebookUserLoggedIn (FirebaseUser _user) { }
		static void FacebookFirstLogin (DBUser _user) { }
		static void FacebookJoinedCampaign (string _campaignID, string _campaignJoinCode) { }
		static void FacebookLoadedSessionPlayer (DBSession _session) { }
		static void FacebookLoadedSessionGM (DBSession _session) { }
		static void FacebookLoadedSessionSpectator (DBSession _session, string _shortcode) { }
		static void FacebookLeftSession (string _sessionID) { }
		static void FacebookCampaignCopied (DBCampaignData _campaign) { }
		static void FacebookCharacterCreated (PlayerCharacter _character) { }
		static void FacebookCharacterSaved (PlayerCharacter _character) { }
		static void FacebookStartTutorial (string _tutorial) { }
		static void FacebookTutorialCompleted (string _tutorial) { }
		static void FacebookStoreOpened () { }
		static void FacebookSpentVirtualCurrency (string _purchasedItem) { }
		static void FacebookStoreItemSelected (string _itemID) { }
		static void FacebookStoreListViews (string _list) { }
		static void FacebookPurchasedSubscription (string _subscription) { }
		static void FacebookPurchasedSparks (string _sparksPack) { }
		static void FacebookOpenedDynamicLink (string _link) { }
		static void FacebookOpenedNewsDeepLink (string _link) { }
		#endregion

		#region Firebase Analytics Wrapper Functions
		/// <summary>
		/// These overloads check CanSendAnaltyic themselves, so they stay gated even when called
		/// from outside the public Log methods.
		/// </summary>
		static void FirebaseGenericEventLog (string _logName) {
			if (CanSendAnaltyic () == false)
				return;

			FirebaseAnalytics.LogEvent (_logName);
		}

		static void FirebaseGenericEventLog (string _logName, Parameter[] _parameters) {
			if (CanSendAnaltyic () == false)
				return;

			FirebaseAnalytics.LogEvent (_logName, _parameters);
		}

		/// <summary>
		/// This is the only Firebase wrapper that reads from the event object. currentInterfaces is
		/// read from InterfaceFactory when the call runs, so it names the interfaces open at
		/// logging time.
		/// </summary>
		static void FirebaseButtonPress (string _eventName, DBButtonPressEvent _buttonPressEvent) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("buttonmethod", _buttonPressEvent.buttonmethod),
				new Parameter ("buttonviewmodel", _buttonPressEvent.buttonviewmodel),
				new Parameter ("buttonLabel", _buttonPressEvent.buttonlabel),
				new Parameter ("currentInterfaces", InterfaceFactory.Instance.currentInterfaceNames),
				new Parameter ("platform", Application.platform.ToString ()) };
			// The platform parameter is the Unity RuntimePlatform name, for example "Android" or
			// "IPhonePlayer".
			FirebaseAnalytics.LogEvent (_eventName, parameters);
		}

		/// <summary>
		/// From here down the wrappers do not check CanSendAnaltyic; they rely on their public
		/// caller. Calling one directly would send from dev, editor and debug runs as well.
		/// </summary>
		static void FirebaseAccountCreated (FirebaseUser _user) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("firebaseID", _user.UserId),
				new Parameter ("email", _user.Email),
				new Parameter ("displayName", _user.DisplayName),
				new Parameter ("loginSource", _user.ProviderId),
				new Parameter ("datecreated", DateTime.Now.ToString ("yyyy-MM-dd HH:mm")),
				new Parameter ("platform", Application.platform.ToString ()) };
			// Firebase parameter keys use camel case ("firebaseID", "loginSource") while the
			// Postgres columns are lower case, so queries across both stores must map the names.
			FirebaseAnalytics.LogEvent (AccountCreated, parameters);
		}

		static void FirebaseUserFirstLogin(DBUser _user) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("firebaseID", _user.user),
				new Parameter ("email", _user.email),
				new Parameter ("displayName", _user.visibleaccountname ),
				new Parameter ("dateloggedin", DateTime.Now.ToString ("yyyy-MM-dd HH:mm")),
				new Parameter ("platform", Application.platform.ToString ()) };
			// "dateloggedin" is formatted from its own DateTime.Now, separate from the Postgres
			// event's timestamp.
			FirebaseAnalytics.LogEvent (FirstLogin, parameters);
		}

		static void FirebaseUserLoggedIn (FirebaseUser _user) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("firebaseID", _user.UserId),
				new Parameter ("email", _user.Email),
				new Parameter ("displayName", _user.DisplayName),
				new Parameter ("loginSource", _user.ProviderId),
				new Parameter ("platform", Application.platform.ToString ()) };
			// FirebaseAnalytics.EventLogin is Firebase's predefined login event name, so logins
			// appear among Firebase's standard events rather than under an "ardent_" name.
			FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventLogin, parameters);
		}

		static void FirebaseJoinedCampaign (string _campaignID, string _campaignJoinCode) {
			Parameter[] parameters = new Parameter[] {
				new Parameter("campaignID", _campaignID),
				new Parameter("campaignJoinCode", _campaignJoinCode),
				new Parameter ("platform", Application.platform.ToString ()) };
			// Same key spelling ("campaignID") as FirebaseCampaignCopied, so both events can be
			// filtered on one parameter.
			FirebaseAnalytics.LogEvent (JoinedCampaign, parameters);
		}

		static void FirebaseLoadedSessionPlayer(DBSession _session) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("sessionID", _session.session),
				new Parameter ("sessionName", _session.sessionname),
				new Parameter ("platform", Application.platform.ToString ()) };
			FirebaseAnalytics.LogEvent (LoadedSessionAsPlayer, parameters);
		}

		static void FirebaseLoadedSessionGM(DBSession _session) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("sessionID", _session.session),
				new Parameter ("sessionName", _session.sessionname),
				new Parameter ("sessionCreationTime", _session.date),
				new Parameter ("containspremiumassets", _session.containssubscriptionassets.ToString()),
				new Parameter ("platform", Application.platform.ToString ()) };
			// containspremiumassets is converted with ToString exactly as on the Postgres side, so
			// both stores hold the same text.
			FirebaseAnalytics.LogEvent (LoadedSessionAsGM, parameters);
		}

		static void FirebaseLoadedSessionSpectator (DBSession _session, string _shortcode) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("sessionID", _session.session),
				new Parameter ("sessionName", _session.sessionname),
				new Parameter ("sessionSpectatorCode", _shortcode),
				new Parameter ("platform", Application.platform.ToString ()) };
			// "sessionSpectatorCode" carries the caller's short code, matching the Postgres column
			// sessionspectatorcode.
			FirebaseAnalytics.LogEvent (LoadedSessionAsSpectator, parameters);
		}

		static void FirebaseLeftSession (string _sessionID) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("sessionID", _sessionID),
				new Parameter ("platform", Application.platform.ToString ()) };
			FirebaseAnalytics.LogEvent (LeftSession, parameters);
		}

		static void FirebaseCharacterCreated (PlayerCharacter _character) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("charOwnerID", _character.characterOwner),
				new Parameter ("charName", _character.characterName),
				new Parameter ("charModel", _character.prefabName),
				new Parameter ("platform", Application.platform.ToString ()) };
			// Character parameters are read straight from PlayerCharacter, so null names or owners
			// reach Firebase exactly as they reach Postgres.
			FirebaseAnalytics.LogEvent (CharacterCreated, parameters);
		}

		static void FirebaseCharacterSaved (PlayerCharacter _character) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("charOwnerID", _character.characterOwner),
				new Parameter ("charName", _character.characterName),
				new Parameter ("charModel", _character.prefabName),
				new Parameter ("charSkinTone", _character.skinToneHex),
				new Parameter ("platform", Application.platform.ToString ()) };
			FirebaseAnalytics.LogEvent (CharacterSaved, parameters);
		}

		static void FirebaseCampaignCopied (DBCampaignData _campaign) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("campaignID", _campaign.campaign),
				new Parameter ("campaignName", _campaign.campaignname),
				new Parameter ("platform", Application.platform.ToString ()) };
			// "campaignID" here is the new copy's id; the source campaign id does not reach
			// Firebase.
			FirebaseAnalytics.LogEvent (CampaignCopied, parameters);
		}

		static void FirebaseStartTutorial (string _tutorial) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("tutorialName", _tutorial),
				new Parameter ("platform", Application.platform.ToString ()) };
			// Start and completion use the same "tutorialName" key, so the two events can be
			// paired in Firebase.
			FirebaseAnalytics.LogEvent (TutorialBegin, parameters);
		}

		static void FirebaseTutorialCompleted (string _tutorial) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("tutorialName", _tutorial),
				new Parameter ("platform", Application.platform.ToString ()) };
			FirebaseAnalytics.LogEvent (TutorialComplete, parameters);
		}

		static void FirebaseStoreOpened () {
			// Uses the name-only LogEvent overload, so this event has no parameters at all.
			FirebaseAnalytics.LogEvent (StoreOpened);
		}

		static void FirebaseSpentVirtualCurrency (string _purchasedItem) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("purchasedItem", _purchasedItem),
				new Parameter ("platform", Application.platform.ToString ()) };
			// Firebase event name is SpendVirtualCurrency, while the Postgres type is
			// DBSpentVirtualCurrencyEvent.
			FirebaseAnalytics.LogEvent (SpendVirtualCurrency, parameters);
		}

		static void FirebaseStoreItemSelected (string _itemID) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("selectedItem", _itemID),
				new Parameter ("platform", Application.platform.ToString ()) };
			// SelectStoreItem is the Firebase name for an item selection in the store.
			FirebaseAnalytics.LogEvent (SelectStoreItem, parameters);
		}

		static void FirebaseStoreListViews (string _list) {
			Parameter[] parameters = new Parameter[] {
				new Parameter("viewedList", _list),
				new Parameter ("platform", Application.platform.ToString ()) };
			// "viewedList" matches the Postgres column viewedlist apart from case.
			FirebaseAnalytics.LogEvent (ViewStoreList, parameters);
		}

		static void FirebaseOpenedDynamicLink (string _link) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("openedLink", _link),
				new Parameter ("platform", Application.platform.ToString ()) };
			// Logged under OpenedDynamicLink; the news variant below uses the same key but a
			// different event name.
			FirebaseAnalytics.LogEvent (OpenedDynamicLink, parameters);
		}

		static void FirebaseOpenedNewsDeepLink (string _link) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("openedLink", _link),
				new Parameter ("platform", Application.platform.ToString ()) };
			FirebaseAnalytics.LogEvent (OpenedNewsDeepLink, parameters);
		}

		static void FirebasePurchasedSubscription (string _subscription) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("subscription", _subscription),
				new Parameter ("platform", Application.platform.ToString ()) };
			// "subscription" is the only key besides platform.
			FirebaseAnalytics.LogEvent (PurchasedSubscription, parameters);
		}

		static void FirebasePurchasedSparks (string _sparksPack) {
			Parameter[] parameters = new Parameter[] {
				new Parameter ("sparksPack", _sparksPack),
				new Parameter ("platform", Application.platform.ToString ()) };
			// "sparksPack" maps to the Postgres column sparkspack.
			FirebaseAnalytics.LogEvent (PurchasedSparks, parameters);
		}
		#endregion

		#region Analytics Helper Functions
		/// <summary>
		/// Returns true if analytics should be logged. False if analytics should not be logged.
		/// Devs accidentally logged a bunch in testing and wasted $ on analytics so this condition is here.
		/// </summary>
		static bool CanSendAnaltyic () {
			// All three conditions must hold: the app is not flagged as dev, it is not running
			// inside the Unity editor, and it is not a development build. Any one of them being
			// true suppresses every destination.
			return AppManager.Instance.isDev == false && Application.isEditor == false && Debug.isDebugBuild == false;
		}

		/// <summary>
		/// Builds a Firebase parameter list by reflection over the public fields of any
		/// IARAnalyticsDataType, using each field's name as the key and its ToString result as the
		/// value.
		/// </summary>
		static Parameter[] CreateFirebaseParameterArray<T> (T _dataObject) where T : IARAnalyticsDataType {
			List<Parameter> parameters = new List<Parameter> ();

			// Type.GetFields with no flags returns the public fields, and .NET does not promise
			// their order, so the parameters can come out in any order.
			FieldInfo[] fields = _dataObject.GetType ().GetFields ();
			foreach (FieldInfo field in fields) {
				// user and datetime columns shouldn't be logged to Firebase
				if (field.Name == "user" || field.Name == "datetime")
					continue;

				// Each field value must be non-null, because ToString is called on it directly; a
				// null field throws here and no array is returned.
				parameters.Add (new Parameter (field.Name, field.GetValue (_dataObject).ToString ()));
			}

			return parameters.ToArray ();
		}
		#endregion Helper
	}
}
