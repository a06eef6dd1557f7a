/*
 * Checks that ProductComparer orders string prices by value: "1.25", "9.5", "30". Compared as
 * text, "30" would sort before "9.5".
 */
using System.Collections.Generic;
using TelreVo.Purchase;
using Xunit;

namespace TelreVo.Tests
{
    public class ProductTests
    {
        [Fact]
        public void ProductComparerSortsByPriceAscending()
        {
            var products = new List<Product> {
                new Product { Id = "b", Price = "9.5" },
                new Product { Id = "a", Price = "1.25" },
                new Product { Id = "c", Price = "30" },
            };
            products.Sort(new ProductComparer());
            Assert.Equal(new[] { "a", "b", "c" }, products.ConvertAll(p => p.Id));
        }
    }
}
