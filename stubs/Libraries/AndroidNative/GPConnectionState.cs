// Stands in for the Android native plug-in's GPConnectionState: the state of the connection to Google Play.
public enum GPConnectionState
{
	STATE_DISCONNECTED,
	STATE_CONNECTED
}
