/*
 * Matches MauWorldDto except that QAU replaces MAU, alongside ProductIdCountDict and
 * BillingUserCount.
 */
using System.Collections.Generic;

namespace Store.Model
{
    public class QauDto
    {
        public QauDto()
        {
             
        }

        public Dictionary<string, string> ProductIdCountDict { get; set; }

        public string BillingUserCount { get; set; }

        public string QAU { get; set; }
    }
}
