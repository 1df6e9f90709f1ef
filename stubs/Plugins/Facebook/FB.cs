// Stands in for the Facebook SDK for Unity (Facebook.Unity: FB, AccessToken, the login, graph and
// share results): nobody is logged in, a login is refused on the next frame, a graph request or a
// share answers an error.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result);

	public enum HttpMethod { GET }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; }
		public string UserId, TokenString;
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface ILoginResult : IResult { }
	public interface IGraphResult : IResult { }
	public interface IShareResult : IResult { }

	class Refusal : ILoginResult, IGraphResult, IShareResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get { return null; } }
	}

	public static class FB
	{
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(Action onInitComplete = null) { onInitComplete?.Invoke(); }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log("[Facebook] login refused");
			Prime31.AbstractManager.Later(() => callback?.Invoke(new Refusal { Error = "Facebook login refused", Cancelled = true }));
		}

		public static void LogOut() { }

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			callback?.Invoke(new Refusal { Error = "Not logged in to Facebook" });
		}

		public static void ShareLink(Uri contentURL, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			callback?.Invoke(new Refusal { Error = "Not logged in to Facebook" });
		}
	}
}
