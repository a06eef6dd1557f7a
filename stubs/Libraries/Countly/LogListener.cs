// Stands in for the Countly SDK's LogListener: receives the SDK's log lines.
namespace Countly
{
	public interface LogListener
	{
		void log(string logText);
	}
}
