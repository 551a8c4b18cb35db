// Stand-in for the platform billing (DraneTro.Purchasing.IStore): every product answers unpaid unless a test marks it paid.
using System.Collections.Generic;
using DraneTro.Async;
using DraneTro.Purchasing;

namespace Platform
{
    public class StoreStandIn : IStore
    {
        private readonly HashSet<string> m_paid = new HashSet<string>();

        // Test hook: the next purchases of this product succeed.
        public void MarkPaid(string productKey)
        {
            m_paid.Add(productKey);
        }

        public bool HasProduct(string key)
        {
            return m_paid.Contains(key);
        }

        public string GetProductPrice(string key)
        {
            return "$0.99";
        }

        public Future<int> RestorePurchases()
        {
            return Future.Value(m_paid.Count);
        }

        public Future Purchase(string key)
        {
            if(!m_paid.Contains(key))
                return Future.Error(new StoreException("Purchase of " + key + " not paid"));
            return Future.Value();
        }
    }
}
