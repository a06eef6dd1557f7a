// Stands in for the Pushwoosh SDK: no push service, so the device never registers; tags are kept.
using System.Collections.Generic;

public class Pushwoosh
{
	public delegate void RegistrationSuccessHandler(string token);

	private static readonly Pushwoosh instance = new Pushwoosh();
	private readonly Dictionary<string, string> tags = new Dictionary<string, string>();

	public static Pushwoosh Instance
	{
		get { return instance; }
	}

	public event RegistrationSuccessHandler OnRegisteredForPushNotifications;

	public void SetStringTag(string tagName, string tagValue)
	{
		tags[tagName] = tagValue;
	}
}
