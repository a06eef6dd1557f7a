// Stands in for the Facebook SDK's HttpMethod: the verb of a Graph API call.
namespace Facebook
{
	public enum HttpMethod
	{
		GET
	}
}
