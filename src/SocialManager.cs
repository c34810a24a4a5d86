using UnityEngine;
using System;
using Facebook.Unity;

/// <summary>
/// The game's wrapper over the Facebook sign-in. It initializes the SDK at start, logs in on
/// request and reports the result to the caller's callbacks, and shows the server's answer to
/// connecting the Facebook id to the account.
/// </summary>
public class SocialManager : SingletonPersistent<SocialManager>
{
	// The player's Facebook picture, received after login; stays null while none has been
	// received, and the leader card is shown instead.
	[HideInInspector] public Texture2D profileImage;

	private Action loginSuccess;
	private Action loginFail;

	void Start()
	{
		if (!FB.IsInitialized)
		{
			FB.Init(OnInitComplete);
		}
	}

	private void OnInitComplete()
	{
		Debug.Log("Facebook initialized, logged in: " + FB.IsLoggedIn);
	}

	public bool isFBInitialized()
	{
		return FB.IsInitialized;
	}

	public bool IsFBLoggedIn()
	{
		return FB.IsInitialized && FB.IsLoggedIn;
	}

	public string GetFBUserID()
	{
		return IsFBLoggedIn() ? AccessToken.CurrentAccessToken.UserId : string.Empty;
	}

	/// <summary>
	/// Logs in to Facebook; on its answer (a later frame) calls success or fail (either may be
	/// null).
	/// </summary>
	public void CallFBLogin(Action success, Action fail)
	{
		loginSuccess = success;
		loginFail = fail;
		if (FB.IsInitialized)
		{
			FB.LogIn(LoginCallback);
		}
		else
		{
			FB.Init(() => FB.LogIn(LoginCallback));
		}
	}

	private void LoginCallback(bool success)
	{
		Action callback = (success && FB.IsLoggedIn) ? loginSuccess : loginFail;
		loginSuccess = null;
		loginFail = null;
		Debug.Log("Facebook login " + ((success && FB.IsLoggedIn) ? "succeeded: " + GetFBUserID() : "failed"));
		if (success && FB.IsLoggedIn)
		{
			// The picture is kept before the caller hears of the login, so its image list has it.
			FB.API("me/picture?type=square&width=128&height=128", picture => { profileImage = picture; if (callback != null) callback(); });
		}
		else if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// The server's answer to ConnectFacebookAccount. A refused id is logged out again, so the
	/// player stays a guest and may try again.
	/// </summary>
	public void FacebookConnectResult(bool success)
	{
		Singleton<LoadingScreenUIManager>.Instance.Loading(false);
		if (success)
		{
			Singleton<HomeScreenUIManager>.Instance.UpdatePlayerProfile();
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Facebook connected to your account!");
		}
		else
		{
			FB.LogOut();
			Singleton<MessageScreenUIManager>.Instance.ShowMessagePanel(true, "Unable to connect this Facebook account.");
		}
	}
}
