/*
 * Plain data holders for in-app purchases: a product with id, price text and currency code, a
 * comparer ordering products by price, an error with a message and optional product id, and a
 * transaction with id, product id and receipt. The ToString overrides produce multi-line text
 * labelled with the type's tag.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Purchase {
    /// <summary>
    /// 商品情報を保持するクラス.
    /// </summary>
    public class Product {
        /// <summary>
        /// 商品ID.
        /// </summary>
        public string Id { get; set; }
        
        /// <summary>
        /// 価格.
        /// </summary>
        public string Price { get; set; }
        
        /// <summary>
        /// 通貨コード.
        /// </summary>
        public string CurrencyCode { get; set; }

        public override string ToString() {
            return string.Format(
                "<TelreVoProduct>\nId={0}\nPrice={1}\nCurrencyCode={2}", Id, Price, CurrencyCode);
        }
    }

    /// <summary>
    /// 価格による昇順ソート.
    /// </summary>
    public class ProductComparer : System.Collections.Generic.Comparer<Product> {
        public override int Compare(Product x, Product y) {
            // Prices are parsed with the current culture on every comparison; a null price throws
            // ArgumentNullException and non-numeric text throws FormatException. Numeric order
            // means "120" sorts before "1200" and "99" before "120", unlike string order.
            var priceX = float.Parse(x.Price);
            var priceY = float.Parse(y.Price);
            return priceX.CompareTo(priceY);
        }
    }

    /// <summary>
    /// 購入エラーを保持するクラス.
    /// </summary>
    public class PurchaseError {
        /// <summary>
        /// An omitted product id becomes an empty string, not null.
        /// </summary>
        public PurchaseError(string message, string productId = "")
        {
            Message   = message;
            ProductId = productId;
        }

        public string Message { get; set; }

        public string ProductId { get; set; }
    }

    /// <summary>
    /// 購入したアイテムのトランザクション情報を保持するクラス.
    /// </summary>
    public class Transaction {
        public string TransactionId { get; set; }
        
        public string ProductId { get; set; }
        
        public string Receipt { get; set; }

        public override string ToString() {
            return string.Format(
                "<TelreVoTransaction>\nTransactionId={0}\nProductId={1}\nReceipt={2}", TransactionId, ProductId, Receipt);
        }
    }
}
