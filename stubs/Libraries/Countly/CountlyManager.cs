// Stands in for the Countly SDK's CountlyManager: no analytics server; each emitted event goes to the log listener only.
using System.Globalization;

public class CountlyManager
{
	private static readonly CountlyManager instance = new CountlyManager();
	private Countly.LogListener logListener;

	public static CountlyManager Instance
	{
		get { return instance; }
	}

	public void setLogListener(Countly.LogListener listener)
	{
		logListener = listener;
	}

	public static void Emit(string key, int count)
	{
		instance.Log("Emit " + key + " count=" + count);
	}

	public static void Emit(string key, int count, double sum)
	{
		instance.Log("Emit " + key + " count=" + count + " sum=" + sum.ToString(CultureInfo.InvariantCulture));
	}

	private void Log(string text)
	{
		if (logListener != null)
		{
			logListener.log(text);
		}
	}
}
