using System;
using System.Linq;
using UnityEngine.Purchasing;

namespace CyroliaIAP
{
	/// <summary>
	/// The store listener: a bought product is granted through AddProduct, one the store no longer
	/// holds as bought is revoked through RemoveProduct after a restore, and both are saved before
	/// the purchase events are raised, so that listeners see the new features.
	/// </summary>
	public class IAPModule_UnityPurchasing_Base : IStoreListener
	{
		public static Action<string> AddProduct;
		public static Action<string> RemoveProduct;
		public static Func<bool> Save;

		private readonly IAPConfig config;
		private IStoreController controller;
		private IExtensionProvider extensions;

		public bool IsInitialized => controller != null;

		public IAPModule_UnityPurchasing_Base(IAPConfig config)
		{
			this.config = config;
			Initialize();
		}

		/// <summary>
		/// Asks the store to start; does nothing once it has.
		/// </summary>
		public void Initialize()
		{
			if (IsInitialized)
				return;
			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (ProductConfig product in config.Products)
				builder.AddProduct(ToStoreID(product.ID_Default), ProductType.NonConsumable);
			UnityPurchasing.Initialize(this, builder);
		}

		public void InitiatePurchase(string id) => controller.InitiatePurchase(ToStoreID(id));

		public void RestoreTransactions()
		{
			extensions.GetExtension<IAppleExtensions>().RestoreTransactions(success =>
			{
				if (success)
				{
					foreach (Product product in controller.products.all.Where(p => !p.hasReceipt))
						RemoveProduct(ToProductID(product.definition.id));
					Save();
				}
				Events.Raise(new OnPurchasesRestored { Success = success });
			});
		}

		public string GetLocalizedPriceString(string id) => controller.products.WithID(ToStoreID(id)).metadata.localizedPriceString;

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			this.controller = controller;
			this.extensions = extensions;
			Events.Raise(new OnIAPInitialized());
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
		{
			AddProduct(ToProductID(purchaseEvent.purchasedProduct.definition.id));
			Save();
			Events.Raise(new OnPurchaseComplete { Product = purchaseEvent.purchasedProduct });
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
		{
			Events.Raise(new OnPurchaseFailed { Product = product, FailureReason = failureReason });
		}

		private string ToStoreID(string productID) => config.AppID + "." + productID;

		private string ToProductID(string storeID) =>
			config.Products.First(p => storeID.EndsWith("." + p.ID_Default, StringComparison.OrdinalIgnoreCase)).ID_Default;
	}
}
