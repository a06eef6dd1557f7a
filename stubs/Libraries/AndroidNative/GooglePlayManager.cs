// Stands in for the Android native plug-in's GooglePlayManager: nobody is signed in, so loading the player fails.
public class GooglePlayManager : Singletone<GooglePlayManager>
{
	/// <summary>
	/// The signed-in player; null, since nobody signs in here.
	/// </summary>
	public GooglePlayerTemplate player { get; private set; }

	public void loadPlayer()
	{
		dispatch("player_loaded", new GooglePlayResult(false, "Not signed in to Google Play"));
	}
}
