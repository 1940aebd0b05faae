// Stand-in for the Reign plug-in's in-app purchase types (namespace Reign): the store settings
// (InAppPurchaseDesc), a product (InAppPurchaseID), its price as the store shows it
// (InAppPurchaseInfo), the enums and the callback delegates. The billing itself is in
// InAppPurchaseManager.cs.
namespace Reign
{
	public enum InAppPurchaseTypes { Consumable, NonConsumable }

	public enum InAppPurchaseAPIs
	{
		NativeWin10, NativeBB10, NativeStoreKit, NativeMacOSX, NativeAmazon, Soomla, NativeCafeBazaar, NativeGooglePlay
	}

	public delegate void InAppPurchaseCreatedCallbackMethod(bool succeeded);
	public delegate void InAppPurchaseBuyCallbackMethod(string inAppID, string receipt, bool succeeded);
	public delegate void InAppPurchaseRestoreCallbackMethod(string inAppID, bool succeeded);
	public delegate void InAppPurchaseAwardCallbackMethod(string inAppID, bool succeeded);
	public delegate void InAppPurchaseGetProductInfoCallbackMethod(InAppPurchaseInfo[] priceInfos, bool succeeded);

	public class InAppPurchaseID
	{
		public string ID;
		public decimal Price;
		public string CurrencySymbol;
		public InAppPurchaseTypes Type;

		public InAppPurchaseID(string id, decimal price, string currencySymbol, InAppPurchaseTypes type)
		{
			ID = id;
			Price = price;
			CurrencySymbol = currencySymbol;
			Type = type;
		}
	}

	public class InAppPurchaseInfo
	{
		public string ID;
		public string FormattedPrice;
	}

	// The products and settings of each store the game can be built for.
	public class InAppPurchaseDesc
	{
		public bool Testing;
		public InAppPurchaseID[] Editor_InAppIDs;
		public InAppPurchaseID[] Steam_InAppIDs;
		public InAppPurchaseAPIs WinRT_InAppPurchaseAPI;
		public InAppPurchaseID[] WinRT_MicrosoftStore_InAppIDs;
		public InAppPurchaseAPIs WP8_InAppPurchaseAPI;
		public InAppPurchaseID[] WP8_MicrosoftStore_InAppIDs;
		public InAppPurchaseAPIs BB10_InAppPurchaseAPI;
		public InAppPurchaseID[] BB10_BlackBerryWorld_InAppIDs;
		public InAppPurchaseAPIs iOS_InAppPurchaseAPI;
		public InAppPurchaseID[] iOS_AppleStore_InAppIDs;
		public string iOS_AppleStore_SharedSecretKey;
		public InAppPurchaseAPIs OSX_InAppPurchaseAPI;
		public InAppPurchaseID[] OSX_OSXNative_InAppIDs;
		public InAppPurchaseAPIs Android_InAppPurchaseAPI;
		public InAppPurchaseID[] Android_GooglePlay_InAppIDs;
		public string Android_GooglePlay_Base64Key;
		public InAppPurchaseID[] Android_Amazon_InAppIDs;
		public InAppPurchaseID[] Android_Samsung_InAppIDs;
		public string Android_Samsung_ItemGroupID;
		public InAppPurchaseID[] Android_Xiaomi_InAppIDs;
		public string Android_Xiaomi_AppId;
		public string Android_Xiaomi_AppKey;
		public InAppPurchaseID[] Android_Soomla_InAppIDs;
	}
}

namespace Reign.Plugin
{
	// The Android Soomla store's setting: how many toman a dollar price is worth. There is no
	// Soomla store here, so it is only kept.
	public static class Soomla_InAppPurchasePlugin_Android
	{
		public static int exchangeRateToman;
	}
}
