using UnityEngine.Purchasing;

namespace CyroliaIAP
{
	// Raised on the Events bus by the purchasing module, after the user data has been saved.
	public class OnPurchaseComplete
	{
		public Product Product;
	}

	public class OnPurchaseFailed
	{
		public Product Product;
		public PurchaseFailureReason FailureReason;
	}

	public class OnPurchasesRestored
	{
		public bool Success;
	}

	public class OnIAPInitialized
	{
	}
}
