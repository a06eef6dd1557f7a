// Stands in for the Android native plug-in's GooglePlayResult: whether a Google Play request succeeded, and its message.
public class GooglePlayResult
{
	public GooglePlayResult(bool isSuccess, string message)
	{
		this.isSuccess = isSuccess;
		this.message = message;
	}

	public bool isSuccess { get; private set; }
	public string message { get; private set; }
}
