/*
 * Holds an Android purchase as a Signature string paired with its PurchaseJson text.
 */
namespace Store.Model
{
    public class AndroidPurchase
    {
        public AndroidPurchase()
        {

        }

        public string Signature { get; set; }
        public string PurchaseJson { get; set; }

    }
}
