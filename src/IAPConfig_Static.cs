/*
 * Builds one static in-app purchase config holding per-platform app IDs and a single product,
 * whose default ID is exposed as FullVersionID.
 */
using CyroliaIAP;

public static class IAPConfig_Static
{
	public static readonly IAPConfig IAPConfig = new IAPConfig
	{
		AppID_Default = "com.cyrolia.corneliuscomposer",
		AppID_iOS = "com.cyrolia.corneliuscomposer.ios",
		AppID_macOS = "com.cyrolia.corneliuscomposer.macos",
		Products = new[]
		{
			new ProductConfig{ ID_Default = "fullappunlock" }
		}
	};
	
	/// <summary>
	/// Static field initializers run in text order, so IAPConfig must stay above this line or
	/// Products would still be null here.
	/// </summary>
	public static readonly string FullVersionID = IAPConfig.Products[0].ID_Default;
}
