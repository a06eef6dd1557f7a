using UnityEngine;

/// <summary>
/// What the login tells the server about the device.
/// </summary>
public static class DeviceInfo
{
	public static string DetectDevice()
	{
		return Application.platform.ToString();
	}
}
