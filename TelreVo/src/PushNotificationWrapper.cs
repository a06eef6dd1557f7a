/*
 * Subscribes at Start to Pushwoosh's push-registration event, whose handler receives the device
 * token.
 */
using UnityEngine;

public class PushNotificationWrapper : MonoBehaviour
{
	void Start()
	{
		Pushwoosh.Instance.OnRegisteredForPushNotifications += HandleOnRegisteredForPushNotifications;
	}

	void HandleOnRegisteredForPushNotifications (string token)
	{
	}
}
