using UnityEngine;
using ICallable = Boo.Lang.ICallable;

/// <summary>
/// Store buy button: shows the price of its sku and buys it through IAPManager on "Click" (sent
/// by a MUI_Button with function "Click" on the same object, like MUI_click_LoadScene_Fade).
/// After a paid purchase the window holding it (UI_Upgrades) is told, so it refreshes.
/// </summary>
[System.Serializable]
public class IAP_click_Purchase : MonoBehaviour, ICallable
{
	public string sku = string.Empty;

	public virtual void OnEnable()
	{
		UpdatePrice();
	}

	public virtual void UpdatePrice()
	{
		TextMesh priceText = GetComponentInChildren<TextMesh>();
		if (priceText && IAPManager.Instance())
			priceText.text = IAPManager.Instance().GetRealPriceInfo(sku);
	}

	public virtual void Click()
	{
		IAPManager iap = IAPManager.Instance();
		if (iap)
			iap.StartCoroutine(iap.BuySku(sku, this));
	}

	// purchase callback of IAPManager.BuySku, with the bought sku: the window holding the button
	// refreshes (UI_Upgrades.UpdateAfterPurchase)
	public object Call(object[] args)
	{
		SendMessageUpwards("UpdateAfterPurchase", args[0], SendMessageOptions.DontRequireReceiver);
		return null;
	}
}
