// Stands in for the Android native plug-in's GooglePlayerTemplate: the signed-in Google Play player.
public class GooglePlayerTemplate
{
	public string id { get; private set; }
}
