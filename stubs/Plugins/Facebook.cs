// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity): the result interface, the access
// token and a sign-in stand-in FB. No network: LogIn always succeeds with a user id made from the
// device id, the player's picture is a blank placeholder (there is no art), and callbacks arrive on a
// later frame. Its state lives on a hidden persistent GameObject, so it lasts for one run of the app.
// src defines the rest of this namespace.
using System;
using System.Collections;
using UnityEngine;

namespace Facebook.Unity
{
	public interface IResult
	{
	}

	public class AccessToken
	{
		public AccessToken(string userId)
		{
			UserId = userId;
		}

		public static AccessToken CurrentAccessToken { get { return FB.HasState ? FB.State.token : null; } }
		public string UserId { get; private set; }
	}

	public static class FB
	{
		internal class FBState : MonoBehaviour
		{
			public bool initialized;
			public AccessToken token;
		}

		static FBState state;

		internal static bool HasState { get { return state != null; } }

		internal static FBState State
		{
			get
			{
				if (state == null)
				{
					GameObject go = new GameObject("FacebookStandIn");
					UnityEngine.Object.DontDestroyOnLoad(go);
					state = go.AddComponent<FBState>();
				}
				return state;
			}
		}

		public static bool IsInitialized { get { return HasState && state.initialized; } }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(Action onInitComplete)
		{
			Later(() =>
			{
				State.initialized = true;
				Debug.Log("FB: initialized (stand-in)");
				if (onInitComplete != null)
					onInitComplete();
			});
		}

		public static void LogIn(Action<bool> callback)
		{
			Later(() =>
			{
				State.token = new AccessToken("fb-" + SystemInfo.deviceUniqueIdentifier);
				Debug.Log("FB: logged in as " + State.token.UserId + " (stand-in)");
				if (callback != null)
					callback(true);
			});
		}

		// The Graph API, for the player's picture ("me/picture"): a blank placeholder texture.
		public static void API(string query, Action<Texture2D> callback)
		{
			Later(() => callback(new Texture2D()));
		}

		public static void LogOut()
		{
			if (HasState)
				state.token = null;
			Debug.Log("FB: logged out");
		}

		static void Later(Action action)
		{
			State.StartCoroutine(Run(action));
		}

		static IEnumerator Run(Action action)
		{
			yield return null;
			action();
		}
	}
}
