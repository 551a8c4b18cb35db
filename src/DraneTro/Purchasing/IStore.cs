using System;
using DraneTro.Async;

namespace DraneTro.Purchasing {

	public interface IStore {
		bool HasProduct(string key);
		/// <summary>
		/// Null when the store has no price for the product.
		/// </summary>
		string GetProductPrice(string key);
		Future<int> RestorePurchases();
		/// <summary>
		/// Fails with StoreException when the purchase is not paid or is cancelled.
		/// </summary>
		Future Purchase(string key);
	}

	public class StoreException : Exception {
		public StoreException(string message) : base(message) {
		}
	}
}
