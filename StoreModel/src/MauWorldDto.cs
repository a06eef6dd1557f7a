/*
 * Same shape as MauEachCountryDto: a ProductIdCountDict map plus BillingUserCount and MAU strings.
 */
using System.Collections.Generic;

namespace Store.Model
{
    public class MauWorldDto
    {
        public MauWorldDto()
        {
             
        }

        public Dictionary<string, string> ProductIdCountDict { get; set; }

        public string BillingUserCount { get; set; }

        public string MAU { get; set; }
    }
}
