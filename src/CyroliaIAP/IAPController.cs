namespace CyroliaIAP
{
	/// <summary>
	/// The app's one purchasing module, made with the app's IAP configuration on the first
	/// Initialize.
	/// </summary>
	public static class IAPController
	{
		private static IAPModule_UnityPurchasing module;

		public static void Initialize()
		{
			if (module == null)
				module = new IAPModule_UnityPurchasing(IAPConfig_Static.IAPConfig);
			else
				module.Initialize();
		}

		public static bool IsInitialized() => module != null && module.IsInitialized;

		public static void InitiatePurchase(string id) => module.InitiatePurchase(id);

		public static void RestoreTransactions() => module.RestoreTransactions();

		public static string GetLocalizedPriceString(string id) => module.GetLocalizedPriceString(id);
	}
}
