using System;
using System.Collections;
using System.Collections.Generic;

using ICallable = Boo.Lang.ICallable;
using UnityEngine;

using Reign;

public class IAPManager : MonoBehaviour
{
	public string googlePlayKey;
	public string xiaomiAppId;
	public string xiaomiAppKey;
	public bool autoRestoreIOS = false;
	public bool autoRestoreOSX = false;
	public bool autoRestoreSteam = false;
	public bool autoRestoreOthers = true;
	public bool manualRestoreIOS = true;
	public bool manualRestoreOSX = true;
	public bool manualRestoreSteam = true;
	public bool manualRestoreOthers = false;
	public float waitForInitializeTimeout = 15f;
	
	public GameObject infoWindow;
	public TextMesh infoWindowText;
	public GameObject infoWindowButtonClose;
	
	[System.NonSerialized]
	protected static IAPManager instance;
	
	protected bool reignCreated = false;
	protected bool reignCreatedValid = false;
	protected bool reignRestored = false;
	protected bool showRestoredInfo = false;
	protected bool reinitializingAfterFailed = false;
	protected List<string> currRestoreItems = new List<string>();
	protected List<string> restorePurchasedItems = new List<string>();
	protected Reign.InAppPurchaseInfo[] reignPriceInfos = null;
	protected bool waitForReignCreate = false;
	protected float startCreateTime = 0;
	protected bool waitForReignPriceInfos = false;
	protected bool reignPriceInfosSucceeded = false;
	protected bool waitForReignRestore = false;
	protected bool requestingPurchase = false;
	protected ICallable purchaseCallback = null;
	protected bool addFreeBonusItem = false;
	protected int addNextFreeBonusItemsCnt = 0;
	
	public static bool HaveFreeBonusItem()
	{
		string sku = GetFreeBonusItemSku();
		int ixFreeItem = GetFreeBonusItemId();
		if (sku.Length == 0)
			return false;
		if (ixFreeItem >= 0 && Player.HaveUsedFreeBonusItem(ixFreeItem))
			return false;
		var item = IAPSku.FindItem(sku);
		if (item != null && !item.consumable && IAPSku.IsNonConsumablePurchased(sku))
			return false;
		return true;
	}
	
	public static string GetFreeBonusItemSku()
	{
		string s = GameConfig.GetConfigValue("IAPFreeBonusItem");
		if (s.Length == 0)
			return string.Empty;
		string[] items = s.Split(new char[]{' '});
		if (items.Length < 2)
			return string.Empty;
		string sku = items[1];
		if (sku != "*" && IAPSku.system_prefix.Length > 0 && !sku.StartsWith(IAPSku.system_prefix, StringComparison.OrdinalIgnoreCase))
			sku = IAPSku.system_prefix + sku;
		return sku;
	}
	
	public static int GetFreeBonusItemId()
	{
		string s = GameConfig.GetConfigValue("IAPFreeBonusItem");
		if (s.Length == 0)
			return 0;
		string[] items = s.Split(new char[]{' '});
		if (items.Length < 2)
			return 0;
		return items[0] == "*" ? -1 : int.Parse(items[0]);
	}
	
	public static IAPManager Instance()
	{
		return instance;
	}
	
	public static void Log(string str)
	{
#if LOG_DEBUG_IAP
		Debug.Log(str);
#endif
	}
	
	public virtual void Awake()
	{
		if (instance == null)
		{
			instance = this;
			return;
		}
		if (transform.parent != null)
			Destroy(transform.parent.gameObject);
		else
			Destroy(gameObject);
	}
	
	public virtual void OnDestroy()
	{
		GameConfig.UnregisterConfigValuesDownloadedCallback(this.OnGameConfigUpdated);
		if (instance == this)
			instance = null;
	}
	
	public virtual void Start()
	{
		GameConfig.RegisterConfigValuesDownloadedCallback(this.OnGameConfigUpdated);
		HideInfoWindow();
		InitReign(false);
	}
	
	public virtual void OnLevelWasLoaded(int level)
	{
		if (LoadingLevel.IsCurrentLoadedLevelBase())
		{
			StartCoroutine( CheckAddItemsFromCloud() );
			if (!IsManualRestore() && restorePurchasedItems.Count > 0 && currRestoreItems.Count == 0)
				currRestoreItems.AddRange(restorePurchasedItems);
		}
	}
	
	public virtual void Update()
	{
		if (waitForReignCreate)
		{
			if (!reignCreated && (Time.time - startCreateTime) > waitForInitializeTimeout)
			{
				reignCreated = true;
				reignCreatedValid = false;
			}
			if (reignCreated)
			{
				waitForReignCreate = false;
				startCreateTime = 0;
				if (reignCreatedValid)
				{
					waitForReignPriceInfos = true;
					ReignGetProductsInfo();
				}
			}
		}
		if (waitForReignPriceInfos && reignPriceInfos != null)
		{
			waitForReignPriceInfos = false;
			if (reinitializingAfterFailed && reignPriceInfosSucceeded)
				UpdateIAPItemsPrices();
			waitForReignRestore = true;
			if (!reignRestored)
			{
				if (!IsManualRestore())
				{
					if (!(Platform.iOS ? autoRestoreIOS : (Platform.steam ? autoRestoreSteam : (Platform.macOsStandalone ? autoRestoreOSX : autoRestoreOthers))))
						reignRestored = true;
					else
						ReignRestore();
				}
			}
		}
		if (waitForReignRestore && (reignRestored || IsManualRestore()))
			waitForReignRestore = false;
		if (showRestoredInfo)
		{
			showRestoredInfo = false;
			if (currRestoreItems.Count > 0)
				StartCoroutine(ShowRestoredItemsInfo(currRestoreItems));
			else
				ShowInfoWindow(Trl.Get("tIAPManualRestoreMsgNoItems"), true);
		}
		if (!waitForReignCreate && !waitForReignPriceInfos && !waitForReignRestore && currRestoreItems.Count > 0 && !requestingPurchase)
		{
			if (IsManualRestore() || LoadingLevel.IsCurrentLoadedLevelBase())
				StepRestorePurchasedItems();
		}
		if (addFreeBonusItem && (infoWindow == null || !infoWindow.activeSelf))
		{
			addFreeBonusItem = false;
			if (HaveFreeBonusItem())
			{
				string sku = GetFreeBonusItemSku();
				int ix = GetFreeBonusItemId();
				if (ix >= 0)
					Player.SetUsedFreeBonusItem(ix);
				if (sku == "*")
				{
					Log("IAP: Adding next free bonus item id=" + ix);
					addNextFreeBonusItemsCnt++;
					ShowInfoWindow(Trl.Get("tIAPInfoGetBonusAnyItemNow"), true);
				}
				else
				{
					Log("IAP: Adding free bonus item id=" + ix + " sku=" + sku);
					OnPurchasedItem(sku, false);
					ShowInfoWindow(Trl.GetFormat("tIAPReceivedFreeBonusItem", Trl.Get("tName_" + GetSkuForTrl(sku))), true);
				}
				UpdateIAPItemsPrices();
			}
		}
	}
	
	public virtual void UpdateIAPItemsPrices()
	{
		IAP_click_Purchase[] purchaseButtons = FindObjectsOfType(typeof(IAP_click_Purchase)) as IAP_click_Purchase[];
		foreach (IAP_click_Purchase it in purchaseButtons)
			if (it.gameObject.activeInHierarchy)
				it.UpdatePrice();
		UpgradeButton[] upgradeButtons = FindObjectsOfType(typeof(UpgradeButton)) as UpgradeButton[];
		foreach (UpgradeButton it in upgradeButtons)
			if (it.gameObject.activeInHierarchy)
				it.UpdatePrice();
	}
	
	public virtual void AddFreeBonusItemFromOtherSource()
	{
		addNextFreeBonusItemsCnt++;
		UpdateIAPItemsPrices();
	}
	
	public virtual bool IsNextPurchaseFreeBonusItem()
	{
		return addNextFreeBonusItemsCnt > 0;
	}
	
	public virtual bool IsManualRestore()
	{
		return (Platform.iOS ? manualRestoreIOS : (Platform.steam ? manualRestoreSteam : (Platform.macOsStandalone ? manualRestoreOSX : manualRestoreOthers)));
	}

	public static string GetSkuForTrl(string sku)
	{
		if (IAPSku.system_prefix.Length > 0 && sku.StartsWith(IAPSku.system_prefix, StringComparison.OrdinalIgnoreCase))
			sku = sku.Substring(IAPSku.system_prefix.Length);
		return sku;
	}

	public virtual string GetSteamItemDescription(string sku)
	{
		return Trl.Get("tName_" + GetSkuForTrl(sku));
	}

	public virtual string GetSteamItemCategory(string sku)
	{
		return "items";
	}

	public virtual void OnManualRestore()
	{
		ReignRestore();
		reignRestored = true;
	}
	
	public virtual bool CanShowManualRestoreButton()
	{
		return (!waitForReignCreate && reignCreatedValid && !reignRestored && IsManualRestore() ? true : false);
	}

	public virtual bool IsInitializationFinished()
	{
		return (reignCreated && !waitForReignCreate && !waitForReignPriceInfos && !waitForReignRestore ? true : false);
	}

	public virtual bool IsInitializationFinishedValid()
	{
		return (IsInitializationFinished() && reignCreatedValid && reignPriceInfosSucceeded ? true : false);
	}
	
	public virtual bool IsRequestingPurchase()
	{
		return requestingPurchase;
	}

	public virtual void BuySku(string sku)
	{
		StartCoroutine(BuySku(sku, null));
	}

	public virtual IEnumerator BuySku(string sku, ICallable _purchaseCallback)
	{
		if (requestingPurchase)
			yield break;
		var item = IAPSku.FindItem(sku);
		if (item == null)
			yield break;
		yield return null;
		if (addNextFreeBonusItemsCnt > 0)
		{
			addNextFreeBonusItemsCnt--;
			Log("IAP -> addNextFreeBonusItemsCnt " + sku);
			OnPurchasedItem(sku, false);
			ShowInfoWindow(Trl.GetFormat("tIAPInfoChosenBonusAnyItem", Trl.Get("tName_" + GetSkuForTrl(sku))), true);
			UpdateIAPItemsPrices();
		}
		else
		{
			Log("IAP: Reign.Buy " + sku);
			requestingPurchase = true;
			purchaseCallback = _purchaseCallback;
			ShowPurchasingInfo(sku);
			DateTime nextWait = DateTime.Now.AddSeconds(30);
			while ((waitForReignCreate || waitForReignPriceInfos || waitForReignRestore) && DateTime.Now < nextWait)
				yield return null;
			if (!IsInitializationFinishedValid())
			{
				ShowInfoWindow(Trl.Get("tIAPNotInitializedProperly"), true);
				requestingPurchase = false;
				purchaseCallback = null;
				yield break;
			}
			InAppPurchaseManager.MainInAppAPI.Buy(sku, new InAppPurchaseBuyCallbackMethod(this.ReignBuyAppCallback));
		}
	}
	
	public virtual void ShowInfoWindow(string text, bool closeButton)
	{
		if (infoWindow && MUI_Input.GetCamera())
		{
			infoWindowText.text = text;
			infoWindow.SetActive(true);
			infoWindow.gameObject.transform.position = MUI_Input.GetCamera().gameObject.transform.position;
			float z = (infoWindow.gameObject.transform.position.z + 0.5f);
			UnityEngine.Vector3 v = infoWindow.gameObject.transform.position;
			v.z = z;
			infoWindow.gameObject.transform.position = v;
			infoWindowButtonClose.SetActive(closeButton);
			infoWindowText.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public virtual void ShowPurchasingInfo(string sku)
	{
		ShowInfoWindow(Trl.GetFormat("tIAPurchasingInfo", Trl.Get("tName_" + GetSkuForTrl(sku))), false);
	}

	public virtual void ShowPurchasedInfo(string sku)
	{
		ShowInfoWindow(Trl.GetFormat("tIAPurchasedInfo", Trl.Get("tName_" + GetSkuForTrl(sku))), true);
	}

	public virtual void ShowSteamOverlayDisabledInfo()
	{
		ShowInfoWindow(Trl.Get("tIAPSteamOverlayDisabledCannotPurchaseInfo"), true);
	}

	public virtual void ShowRestoringPurchasesInfo()
	{
		ShowInfoWindow(Trl.Get("tIAPRestoringPurchasesInfo"), false);
	}
	
	public virtual void HideInfoWindow()
	{
		if (infoWindow)
			infoWindow.SetActive(false);
	}

	public virtual IEnumerator ShowRestoredItemsInfo(List<string> restoredItems)
	{
		var items = new List<string>();
		for (int idx = 0; idx < restoredItems.Count; idx++)
			items.Add(restoredItems[idx]);
		while (items.Count > 0)
		{
			string msg = null;
			msg = Trl.Get("tIAPManualRestoreMsgRestoredItems");
			for (int cnt = 0; items.Count > 0 && cnt < 5; items.RemoveAt(0), cnt++)
				msg += "\n" + "   " + Trl.Get("tName_" + GetSkuForTrl(items[0]));
			if (items.Count > 0)
				msg += "\n" + "   " + "...";
			ShowInfoWindow(msg, true);
			if (items.Count > 0)
			{
				while (infoWindow.activeSelf)
				{
					DateTime nextWait = DateTime.Now.AddSeconds(0.05f);
					while (DateTime.Now < nextWait)
						yield return null;
				}
			}
			else
			{
				break;
			}
		}
	}
	
	public virtual void OnPurchasedItem(string sku, bool afterBuy)
	{
		Log("IAP: OnPurchasedItem " + sku);
		var iapSkuItem = IAPSku.FindItem(sku);
		if (iapSkuItem != null)
		{
			if (afterBuy)
				AddPurchaseToLog(sku);
			IAPSku.OnPurchasedItem(iapSkuItem);
			if (!iapSkuItem.consumable)
			{
				int idx;
				for (idx = 0; idx < restorePurchasedItems.Count; idx++)
					if (restorePurchasedItems[idx] == sku)
						break;
				if (idx >= restorePurchasedItems.Count)
					restorePurchasedItems.Add(sku);
			}
		}
		else
		{
			Debug.LogError("OnPurchasedItem - not found sku");
		}
		if (afterBuy)
		{
			if (purchaseCallback != null)
				purchaseCallback.Call(new object[] { sku });
			ShowPurchasedInfo(sku);
			if (HaveFreeBonusItem())
				addFreeBonusItem = true;
		}
		purchaseCallback = null;
	}
	
	public virtual void AddPurchaseToLog(string sku)
	{
		string paymentType = string.Empty;
		if (Platform.amazon)
		{
			paymentType = "AMAZON";
		}
		else if (Platform.androidAppsClub)
		{
			paymentType = "APPSCLUB";
		}
		else if (Platform.androidLeTang)
		{
			paymentType = "HUAWEI";
		}
		else
		{
			paymentType = "GOOGLE";
		}
		int minLevel = 1;
		if (Player.currentRace == 0)
			minLevel = 1;
		else if (Player.currentRace == 2)
			minLevel = 301;
		else if (Player.currentRace == 1)
			minLevel = 401;
		else if (Player.currentRace == 3)
			minLevel = 501;
		string s = sku + "|" + paymentType + "|" + Player.currentRace + "|" + MissionManager.GetAllStarsFromRange(minLevel, minLevel+98) + "|" + MissionManager.GetAllStars();
		Player.AddInAppPurchaseLog(s);
	}
	
	public virtual void StepRestorePurchasedItems()
	{
		int index = 0;
		while (index < currRestoreItems.Count)
		{
			string sku = currRestoreItems[index];
			IAPSkuItem item = IAPSku.FindItem(sku);
			if (item != null)
			{
				if (!item.consumable || Platform.steam)
				{
					// in Steam there is no information which DLCs are already purchased so we have to purchase this every time
					Log("IAP: StepRestorePurchasedItems -> purchasing non-consumable / Steam consumable " + sku);
					OnPurchasedItem(sku, false);
					currRestoreItems.RemoveAt(index);
					continue;
				}
			}
			else
			{
				Log("IAP: StepRestorePurchasedItems -> already purchased non-consumable" + sku);
				currRestoreItems.RemoveAt(index);
				continue;
			}
			index++;
		}
		if (currRestoreItems.Count == 0)
			return;
		if (!Platform.amazonAppstore)
		{
			string sku = currRestoreItems[0];
			currRestoreItems.RemoveAt(0);
			Log("IAP: StepRestorePurchasedItems -> buying consumable" + sku);
			requestingPurchase = true;
			InAppPurchaseManager.MainInAppAPI.Buy(sku, new InAppPurchaseBuyCallbackMethod(this.ReignRestoreAppCallback));
		}
		else
		{
			// Amazon appstore doesn't support manual items restoration - such items are kept as consumable
			// Clear list to not restore manually
			currRestoreItems.Clear();
		}
	}
	
	public virtual void AddSkuFromOtherSource(string sku)
	{
		Log("IAP: AddSkuFromOtherSource " + sku);
		var item = IAPSku.FindItem(sku);
		if (item == null)
		{
			Log("IAP: AddSkuFromOtherSource - not found " + sku);
		}
		else
		{
			OnPurchasedItem(item.sku, false);
		}
	}
	
	public static float GetPriceXiaoMi(float priceUSD)
	{
		int price = (int)Mathf.Round(priceUSD * 100.0f);
		switch (price)
		{
		case 99:
			return 0.99f;
		case 149:
			return 1.49f;
		case 199:
			return 1.99f;
		case 249:
			return 2.49f;
		case 299:
			return 2.99f;
		case 349:
			return 3.49f;
		case 399:
			return 3.99f;
		case 449:
			return 4.49f;
		case 499:
			return 4.99f;
		case 549:
			return 5.49f;
		case 599:
			return 5.99f;
		case 649:
			return 6.49f;
		case 699:
			return 6.99f;
		case 749:
			return 7.49f;
		case 799:
			return 7.99f;
		case 849:
			return 8.49f;
		case 899:
			return 8.99f;
		case 949:
			return 9.49f;
		case 999:
			return 9.99f;
		}
		return (float)price / 100.0f;
	}
	
	public virtual IEnumerator CheckAddItemsFromCloud()
	{
		if (CloudSave_UserSession.add_sku_items.Length == 0)
			yield break;
		yield return new WaitForSeconds(1);
		while (!UI_Ingame.IsVisible())
			yield return new WaitForSeconds(0.5f);
		if (!LoadingLevel.IsCurrentLoadedLevelBase())
		    yield break;
		var skuItems = CloudSave_UserSession.add_sku_items.Split(new char[]{';'});
		string msg = string.Empty;
		bool tournamentPrize = false;
		bool choiceItem = false;
		for (int idx = 0; idx < skuItems.Length; idx++)
		{
			bool prize = false;
			skuItems[idx] = skuItems[idx].Trim();
			if (skuItems[idx].StartsWith("(prize)", StringComparison.OrdinalIgnoreCase))
			{
				tournamentPrize = true;
				prize = true;
				skuItems[idx] = skuItems[idx].Substring("(prize)".Length);
			}
			msg += "\n";
			if (skuItems[idx] == "*")
			{
				msg += Trl.Get("tCloudAnyPremiumItemName");
				choiceItem = true;
				AddFreeBonusItemFromOtherSource();
			}
			else if (skuItems[idx] == "test_all_scrolls_10")
			{
				if (TestingHelper.instance)
				{
					TestingHelper.instance.AddAllScrollsAndPotions(10);
					msg += "[TEST] " + "10x all scrolls and potions";
				}
			}
			else
			{
				AddSkuFromOtherSource(IAPSku.system_prefix + skuItems[idx]);
				msg += Trl.Get("tName_" + GetSkuForTrl(skuItems[idx]));
			}
		}
		if (tournamentPrize)
			msg = Trl.Get("tInfoTournamentPrizeFromCloud") + msg;
		else
			msg = Trl.Get("tInfoRestoredSkuItemsFromCloud") + msg;
		if (choiceItem)
		{
			msg += "\n";
			msg += Trl.Get("tCloudConsumeAnyPremiumItemMessage");
		}
		CloudSave_UserSession.add_sku_items = string.Empty;
		MultiplayerWWW.ResetAddSkuItems();
		MessageBox.Show(msg);
	}
	
	public virtual void CheckReinitializeIfFailed()
	{
		if (IsInitializationFinished() && !IsInitializationFinishedValid())
		{
			Log("IAP: CheckReinitializeIfFailed -> reinitializing");
			InitReign(true);
		}
	}
	
	public virtual void OnGameConfigUpdated()
	{
		if (GameConfig.HaveConfigValue("ExchangeRateToman"))
			Reign.Plugin.Soomla_InAppPurchasePlugin_Android.exchangeRateToman = GameConfig.GetConfigValueAsInt("ExchangeRateToman");
	}
	
	public virtual void InitReign(bool reinitializing)
	{
		if (GameConfig.HaveConfigValue("ExchangeRateToman"))
			Reign.Plugin.Soomla_InAppPurchasePlugin_Android.exchangeRateToman = GameConfig.GetConfigValueAsInt("ExchangeRateToman");
		reignCreated = false;
		reignCreatedValid = false;
		reignRestored = false;
		showRestoredInfo = false;
		waitForReignCreate = true;
		startCreateTime = Time.time;
		waitForReignPriceInfos = false;
		reignPriceInfosSucceeded = false;
		waitForReignRestore = false;
		reignPriceInfos = null;
		reinitializingAfterFailed = reinitializing;
		if (Platform.noIAPshop)
		{
			reignCreatedValid = true;
			reignCreated = true;
			waitForReignCreate = false;
			return;
		}
		List<Reign.InAppPurchaseID> reignItems = new List<Reign.InAppPurchaseID>();
		IAPSkuItem[] items = IAPSku.GetAllItems();
		for (int index=0; index < items.Length; index++)
		{
			string currencyCode = "$";
			float priceValue = 0;
			float.TryParse(items[index].price.Split('/')[0].Replace("$",string.Empty), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out priceValue);
			if (Platform.androidXiaomi)
			{
				currencyCode = Trl.Get("tIAPXiaomiCurrency");
				priceValue = GetPriceXiaoMi(priceValue);
			}
			reignItems.Add(new Reign.InAppPurchaseID(items[index].sku, (decimal)priceValue, currencyCode, items[index].consumable ? InAppPurchaseTypes.Consumable : InAppPurchaseTypes.NonConsumable));
		}
		Reign.InAppPurchaseID[] inAppIDs = reignItems.ToArray();
		// InAppPurchaseDesc
		InAppPurchaseDesc inAppDesc = new InAppPurchaseDesc();
		inAppDesc.Testing = false;
		inAppDesc.Editor_InAppIDs = inAppIDs;
		inAppDesc.Steam_InAppIDs = inAppIDs;
		inAppDesc.WinRT_InAppPurchaseAPI = InAppPurchaseAPIs.NativeWin10;
		inAppDesc.WinRT_MicrosoftStore_InAppIDs = inAppIDs;
		inAppDesc.WP8_InAppPurchaseAPI = InAppPurchaseAPIs.NativeWin10;
		inAppDesc.WP8_MicrosoftStore_InAppIDs = inAppIDs;
		inAppDesc.BB10_InAppPurchaseAPI = InAppPurchaseAPIs.NativeBB10;
		inAppDesc.BB10_BlackBerryWorld_InAppIDs = inAppIDs;
		inAppDesc.iOS_InAppPurchaseAPI = InAppPurchaseAPIs.NativeStoreKit;
		inAppDesc.iOS_AppleStore_InAppIDs = inAppIDs;
		// Your IOs Store AppleStore Shared Secret Key if you are using IOS subscriptions
		inAppDesc.iOS_AppleStore_SharedSecretKey = "";
		// OSX
		inAppDesc.OSX_InAppPurchaseAPI = InAppPurchaseAPIs.NativeMacOSX;
		inAppDesc.OSX_OSXNative_InAppIDs = inAppIDs;
		if (Platform.amazon)
		{
			inAppDesc.Android_InAppPurchaseAPI = InAppPurchaseAPIs.NativeAmazon;
		}
		else if (Platform.androidXiaomi)
		{
			inAppDesc.Android_InAppPurchaseAPI = InAppPurchaseAPIs.Soomla;
		}
		else if (Platform.cafeBazaar)
		{
			inAppDesc.Android_InAppPurchaseAPI = InAppPurchaseAPIs.NativeCafeBazaar;
		}
		else
		{
			inAppDesc.Android_InAppPurchaseAPI = InAppPurchaseAPIs.NativeGooglePlay;
		}
		inAppDesc.Android_GooglePlay_InAppIDs = inAppIDs;
		// Your Android Store GooglePlay Base64 Key
		inAppDesc.Android_GooglePlay_Base64Key = googlePlayKey;
		inAppDesc.Android_Amazon_InAppIDs = inAppIDs;
		inAppDesc.Android_Samsung_InAppIDs = inAppIDs;
		// Your Android Store Samsung ItemGroup ID
		inAppDesc.Android_Samsung_ItemGroupID = "";
		inAppDesc.Android_Xiaomi_InAppIDs = inAppIDs;
		// Your Android Store Xiaomi AppId
		inAppDesc.Android_Xiaomi_AppId = xiaomiAppId;
		// Your Android Store Xiaomi AppKey
		inAppDesc.Android_Xiaomi_AppKey = xiaomiAppKey;
		inAppDesc.Android_Soomla_InAppIDs = inAppIDs;
		Log("IAP: Reign.InAppPurchaseManager.Init");
		InAppPurchaseManager.Init(inAppDesc, new InAppPurchaseCreatedCallbackMethod(this.ReignCreatedCallback));
	}
	
	private void ReignCreatedCallback(bool succeeded)
	{
		Log("IAP: ReignCreatedCallback: " + succeeded);
		reignCreatedValid = succeeded;
		reignCreated = true;
	}
	
	private void ReignRestore()
	{
		if (Platform.noIAPshop)
		{
			reignRestored = true;
			return;
		}
		if (IsManualRestore())
			ShowRestoringPurchasesInfo();
		Log("IAP: AwardInterruptedPurchases");
		InAppPurchaseManager.MainInAppAPI.AwardInterruptedPurchases(new InAppPurchaseAwardCallbackMethod(this.ReignAwardInterruptedPurchase));
		Log("IAP: ReignRestore");
		InAppPurchaseManager.MainInAppAPI.Restore(new InAppPurchaseRestoreCallbackMethod(this.ReignRestoreAppsCallback));
	}
	
	private void ReignRestoreAppsCallback(string inAppID, bool succeeded)
	{
		if (succeeded)
			Log("IAP: ReignRestoreAppsCallback: " + inAppID + " -> " + succeeded);
		reignRestored = true;
		if (IsManualRestore())
			HideInfoWindow();
		int index = InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
		if (index != -1)
		{
			if (succeeded)
				Log("IAP: Restore Status: " + inAppID + ": " + succeeded + " Index: " + index);
			if (succeeded)
			{
				Log("IAP: Restore -> add to restorePurchasedItems " + inAppID);
				int idx = 0;
				for (idx = 0; idx < restorePurchasedItems.Count; idx++)
					if (restorePurchasedItems[idx] == inAppID)
						break;
				if (idx >= restorePurchasedItems.Count)
				{
					restorePurchasedItems.Add(inAppID);
					if (inAppID == IAPSku.sku_hexheroes_remove_ads)
						AdsManager.SetRemovedAds();
				}
				idx = 0;
				for (idx = 0; idx < currRestoreItems.Count; idx++)
					if (currRestoreItems[idx] == inAppID)
						break;
				if (idx >= currRestoreItems.Count)
				{
					currRestoreItems.Add(inAppID);
					if (inAppID == IAPSku.sku_hexheroes_remove_ads)
						AdsManager.SetRemovedAds();
				}
			}
		}
		if (IsManualRestore())
		{
			if (succeeded)
				showRestoredInfo = true;
		}
	}
	
	private void ReignGetProductsInfo()
	{
		if (Platform.noIAPshop)
		{
			reignPriceInfos = new Reign.InAppPurchaseInfo[0];
			reignPriceInfosSucceeded = true;
			return;
		}
		Log("IAP: ReignGetProductsInfo");
		InAppPurchaseManager.MainInAppAPI.GetProductInfo(new InAppPurchaseGetProductInfoCallbackMethod(this.ReignProductInfoCallback));
	}
	
	private void ReignProductInfoCallback(Reign.InAppPurchaseInfo[] priceInfos, bool succeeded)
	{
		Log("IAP: ReignGetProductsInfo succeeded=" + succeeded + " itemsCount=" + ((priceInfos != null) ? priceInfos.Length : -1));
		reignPriceInfosSucceeded = succeeded;
		if (succeeded)
			reignPriceInfos = priceInfos;
		else
			reignPriceInfos = new Reign.InAppPurchaseInfo[0];
	}

	public virtual string GetRealPriceInfo(string sku)
	{
		if (Platform.noIAPshop)
			return string.Empty;
		if (reignPriceInfos == null)
			return string.Empty;
		for (int i = 0; i < reignPriceInfos.Length; i++)
		{
			if (reignPriceInfos[i].ID == sku)
				return reignPriceInfos[i].FormattedPrice;
		}
		return string.Empty;
	}

	private void ReignAwardInterruptedPurchase(string inAppID, bool succeeded)
	{
		int index = InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
		Log("IAP: ReignAwardInterruptedPurchase: " + inAppID + "\n Success: " + succeeded + "\n Index: " + index);
		if (succeeded)
			OnPurchasedItem(inAppID, false);
	}
	
	private void ReignBuyAppCallback(string inAppID, string receipt, bool succeeded)
	{
		int index = InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
		Log("IAP: ReignBuyAppCallback: " + inAppID + "\n Success: " + succeeded + "\n Index: " + index + "\n receipt: " + (receipt != null ? (receipt.Length <= 10 ? receipt : receipt.Substring(0,10) + "...") : "null"));
		if (succeeded)
			OnPurchasedItem(inAppID, true);
		else
			HideInfoWindow();
		requestingPurchase = false;
		purchaseCallback = null;
	}
	
	private void ReignRestoreAppCallback(string inAppID, string receipt, bool succeeded)
	{
		int index = InAppPurchaseManager.MainInAppAPI.GetAppIndexForAppID(inAppID);
		Log("IAP: ReignRestoreAppCallback: " + inAppID + "\n Success: " + succeeded + "\n Index: " + index + "\n receipt: " + (receipt != null ? (receipt.Length <= 10 ? receipt : receipt.Substring(0,10) + "...") : "null"));
		requestingPurchase = false;
		if (succeeded)
			OnPurchasedItem(inAppID, false);
	}
}
