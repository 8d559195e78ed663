/*
 * Keeps one device signed in per account by comparing a login token stored in the database with a
 * cached copy. SetCurrentLoginAuth writes a fresh token under the current user's LoginToken path,
 * then caches it, turns on checking and marks the user logged in. While checking is on, Update
 * counts down checkTime and starts ValidateLoginWithDatabase, which reads the user node and
 * compares tokens. A failed read or a mismatch signs the user out through
 * Dispatcher.RunOnMainThread, shows a dialogue and resets state via CleanData.
 */
using System;
using System.Collections;
using Evleren.Core;
using Evleren.Core.FirebaseFriends;
using UnityEngine;

public class FirebaseAuthVerifier : MonoBehaviour
{
  [Tooltip("Wether we check the user auth at all")]
  public bool timerActive = true;
  
  [HideInInspector] public string currentLoginToken = String.Empty;
  public float checkTime = 5;

  private Coroutine m_authCoroutine;
  private bool m_checkLogon = false;
  private float m_currentTime = 0.0f;
  [HideInInspector] public bool loggedIn;

  private void Update()
  {
    // The countdown pauses while checks are off or a validation read is in flight, so each
    // interval starts only after the previous read returns.
    if (!m_checkLogon || m_authCoroutine != null)
      return;

    if (m_currentTime > 0)
    {
      m_currentTime -= Time.deltaTime;
      if (m_currentTime <= 0)
      {
        // Async Database Check, occuring on an interval
        if (m_authCoroutine == null)
        {
          ValidateLoginWithDatabase(validated =>
          {
            if (!validated)
            {
	            Dispatcher.RunOnMainThread(LogOffUser);
            }
          });
          // With checkTime 5, the next read begins about 5 seconds after this one finishes,
          // because the countdown is frozen while it runs.
          m_currentTime = checkTime;
        }
      }
    }
  }

  private void LogOffUser()
  {
	  FirebaseLogin.Instance.SignOut();
    InterfaceFactory.Instance.CreateDialogueBox().Setup("Logged Out", "You have been signed into another device, logging you out of this one.",null);
	  CleanData();
  }

  public void CleanData()
  {
	  ToggleCheckLogon(false);
	  if (m_authCoroutine != null)
	  {
		  StopCoroutine(m_authCoroutine);
		  m_authCoroutine = null;
	  }

	  loggedIn = false;
  }

  public void ToggleCheckLogon(bool _val)
  {
    // Dev builds and a disabled timer force checking off, whatever value is passed.
    if (AppManager.Instance.isDev || !timerActive)
    {
	    m_checkLogon = false;
      return;
    }
	  
	  m_checkLogon = _val;
	  m_currentTime = checkTime;
  }

  /// <summary>
  /// Async Method for getting login data on thread. Meant to be run on an interval to check login authorization
  /// </summary>
  public void SetCurrentLoginAuth()
  {
    if(!loggedIn || !timerActive)
      StartCoroutine(SetLogonAuthCoroutine());
  }

  // Authorize Login. Runs only once on login, then cached
  private IEnumerator SetLogonAuthCoroutine()
  {
    // The current tick count acts as a per-login token; a login on another device writes a
    // different value, which the periodic comparison then catches.
    string auth = DateTime.Now.Ticks.ToString();
    Debug.Log("Setting Auth: " + auth);
    yield return FirebaseFriends.SetValueOfDatabase(auth, new[] {"users/" + AppManager.Instance.currentUserId + "/LoginToken"}, a =>
    {
      currentLoginToken = auth;
      ToggleCheckLogon(true);
      loggedIn = true;
    });
  }
  
  public void ValidateLoginWithDatabase(Action<bool> _onFinished)
  {
    // Let's start verification!
    m_authCoroutine = StartCoroutine(GetLoginAuthValidation(validated =>
    {
      _onFinished(validated);
      // Clearing the handle lets Update resume counting down.
      m_authCoroutine = null;
    }));
  }

  public IEnumerator GetLoginAuthValidation(Action<bool> _onFinished)
  {
    yield return FirebaseFriends.GetValueFromDatabase(new[] {"users/" + AppManager.Instance.currentUserId}, suceeded =>
    {
      if (!suceeded)
      {
	      _onFinished(false);
        return;
      }

      // A failed read and a token mismatch both report false, and either one leads to sign-out.
      bool success = currentLoginToken == FirebaseFriends.snapshot.Child("LoginToken").Value.ToString();
      _onFinished(success);
    });
  }
}
