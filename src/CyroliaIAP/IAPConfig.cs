namespace CyroliaIAP
{
	/// <summary>
	/// The store's app IDs per platform and the products sold; a product's store ID is the app ID,
	/// a dot and the product's ID.
	/// </summary>
	public class IAPConfig
	{
		public string AppID_Default;
		public string AppID_iOS;
		public string AppID_macOS;
		public ProductConfig[] Products;

		public string AppID
		{
			get
			{
#if UNITY_IOS
				return AppID_iOS;
#elif UNITY_STANDALONE_OSX
				return AppID_macOS;
#else
				return AppID_Default;
#endif
			}
		}
	}

	public class ProductConfig
	{
		public string ID_Default;
	}
}
