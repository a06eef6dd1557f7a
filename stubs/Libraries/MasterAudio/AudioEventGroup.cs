// Stands in for Master Audio's AudioEventGroup: a named group of audio events that a custom event receiver answers with.
namespace DarkTonic.MasterAudio
{
	public class AudioEventGroup
	{
	}
}
