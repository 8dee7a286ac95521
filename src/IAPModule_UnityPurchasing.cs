/*
 * Thin subclass that only forwards the given config to its base purchasing module.
 */
using CyroliaIAP;

public class IAPModule_UnityPurchasing : IAPModule_UnityPurchasing_Base
{
	public IAPModule_UnityPurchasing(IAPConfig IAPConfig) : base(IAPConfig) {}
}
