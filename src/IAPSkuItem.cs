using UnityEngine;

/// <summary>
/// One store product: its sku, whether it can be bought again, the price shown by the billing
/// service, and what buying it grants (the callback gets the item, customValInt1 is its amount or id).
/// </summary>
[System.Serializable]
public class IAPSkuItem
{
	public string sku;
	public bool consumable;
	public string price;
	public System.Action<IAPSkuItem> purchaseItemCallback;
	public int customValInt1;

	public IAPSkuItem(string sku, bool consumable, string price, System.Action<IAPSkuItem> purchaseItemCallback, int customValInt1)
	{
		this.sku = sku;
		this.consumable = consumable;
		this.price = price;
		this.purchaseItemCallback = purchaseItemCallback;
		this.customValInt1 = customValInt1;
	}
}
