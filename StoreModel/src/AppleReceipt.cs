namespace Store.Model
{
	/// <summary>
	/// The receipt part of a receipt check reply; the client reads none of its fields.
	/// </summary>
	public class AppleReceipt
	{
		public AppleReceipt()
		{
			
		}
	}
}
