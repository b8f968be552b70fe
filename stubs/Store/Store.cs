// Stand-in for the app store's billing service that StarBuyer buys star packs through. It knows
// its own products and prices and declines every purchase: only a test's own call may set
// PaysPurchases.
using System;
using System.Collections.Generic;

namespace Billing
{
    public static class Store
    {
        private static readonly Dictionary<string, string> _prices = new Dictionary<string, string>
        {
            { "star_pack_1", "$0.99" },
            { "star_pack_2", "$4.99" },
        };

        private static readonly HashSet<string> _products = new HashSet<string>();

        public static bool PaysPurchases { get; set; }

        /// <summary>
        /// Answers at once; true when at least one asked-for product is on sale.
        /// </summary>
        public static void Initialize(IEnumerable<string> productIds, Action<bool> onInitialized)
        {
            _products.Clear();
            foreach (var id in productIds)
            {
                if (_prices.ContainsKey(id)) _products.Add(id);
            }
            onInitialized(_products.Count > 0);
        }

        public static string GetPrice(string productId)
        {
            return _products.Contains(productId) ? _prices[productId] : string.Empty;
        }

        public static void Purchase(string productId, Action<string, bool> onDone)
        {
            bool paid = PaysPurchases && _products.Contains(productId);
            Console.WriteLine("store: " + productId + (paid ? " paid" : " declined"));
            onDone(productId, paid);
        }
    }
}
