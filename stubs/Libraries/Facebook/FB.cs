// Stands in for the Facebook SDK's FB: no Facebook account on this device, so nobody is logged in and each call answers an error.
using System.Collections.Generic;
using Facebook;

public static class FB
{
	public static bool IsLoggedIn { get; private set; }

	public static void Init(System.Action onInitComplete)
	{
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	/// <summary>
	/// There is no account to log in with: answers an error and nobody is logged in.
	/// </summary>
	public static void Login(string scope, FacebookDelegate callback = null)
	{
		IsLoggedIn = false;
		Answer(callback);
	}

	public static void Logout()
	{
		IsLoggedIn = false;
	}

	/// <summary>
	/// An app request (invite) to friends: answers an error, since nobody is logged in.
	/// </summary>
	public static void AppRequest(string message, string[] to, string[] excludeIds, string data, string title, FacebookDelegate callback = null)
	{
		Answer(callback);
	}

	/// <summary>
	/// A post to the user's feed: answers an error, since nobody is logged in.
	/// </summary>
	public static void Feed(string link, string linkName, string linkCaption, string linkDescription, string picture, FacebookDelegate callback = null)
	{
		Answer(callback);
	}

	/// <summary>
	/// Answers the callback at once with an error, in the Graph API's shape, since nobody is logged in.
	/// </summary>
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		Answer(callback);
	}

	private static void Answer(FacebookDelegate callback)
	{
		if (callback != null)
		{
			const string error = "Not logged in to Facebook";
			callback(new FBResult("{\"error\":\"" + error + "\"}", error));
		}
	}
}
