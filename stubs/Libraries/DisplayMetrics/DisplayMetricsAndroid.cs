// Stands in for the DisplayMetricsAndroid plug-in: the screen's pixels, at the density of a 4-inch phone.
using UnityEngine;

public static class DisplayMetricsAndroid
{
	public static int WidthPixels
	{
		get { return Screen.width; }
	}

	public static int HeightPixels
	{
		get { return Screen.height; }
	}

	public static float XDPI
	{
		get { return 326.0f; }
	}

	public static float YDPI
	{
		get { return 326.0f; }
	}
}
