// Stands in for the Android native plug-in's GooglePlayConnection: no Google Play account on this device, so it never connects.
public class GooglePlayConnection : Singletone<GooglePlayConnection>
{
	private static GPConnectionState _state = GPConnectionState.STATE_DISCONNECTED;

	public static GPConnectionState state
	{
		get { return _state; }
	}

	public void start(int clientsToUse)
	{
		_state = GPConnectionState.STATE_DISCONNECTED;
	}

	/// <summary>
	/// There is no account to sign in with: the connection stays down and "player_connected" never comes.
	/// </summary>
	public void connect()
	{
		_state = GPConnectionState.STATE_DISCONNECTED;
	}
}
