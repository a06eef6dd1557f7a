/*
 * Pairs an AppleReceipt object with an integer status, the only non-string value here.
 */
namespace Store.Model
{
    public class AppleVerifyReceiptResponse
    {
        public AppleVerifyReceiptResponse()
        {

        }

        public AppleReceipt receipt { get; set; }
        public int status { get; set; }

    }
}
