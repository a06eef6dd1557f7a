// Stands in for the Facebook SDK's FB: no Facebook account on this device, so nobody is logged in and each call answers an error.
using System.Collections.Generic;
using Facebook;

public static class FB
{
	public static bool IsLoggedIn { get; private set; }

	/// <summary>
	/// Answers the callback at once with an error, in the Graph API's shape, since nobody is logged in.
	/// </summary>
	public static void API(string query, HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		if (callback != null)
		{
			const string error = "Not logged in to Facebook";
			callback(new FBResult("{\"error\":\"" + error + "\"}", error));
		}
	}
}
