/*
 * Groups figures as text: a ProductIdCountDict string-to-string map, a BillingUserCount and MAU,
 * so callers must parse numbers themselves.
 */
using System.Collections.Generic;

namespace Store.Model
{
    public class MauEachCountryDto
    {
        public MauEachCountryDto()
        {
             
        }

        public Dictionary<string, string> ProductIdCountDict { get; set; }

        public string BillingUserCount { get; set; }

        public string MAU { get; set; }
    }
}
