// Stand-in for the Reign plug-in's billing (InAppPurchaseManager and InAppAPI): there is no store
// here, so it knows the products it was given and their prices, and answers every purchase as not
// paid and every restore as nothing bought. Only a test may make one purchase pay, through
// TestPayNextBuy(). Answers come through the callbacks, at once.
using System.Globalization;
using UnityEngine;

namespace Reign
{
	public static class InAppPurchaseManager
	{
		public static InAppAPI MainInAppAPI { get; private set; }

		internal static bool payNextBuy;

		// Takes the products of the first store list that has any (the game gives every store the
		// same list).
		public static InAppAPI Init(InAppPurchaseDesc desc, InAppPurchaseCreatedCallbackMethod createdCallback)
		{
			InAppPurchaseID[][] lists = {
				desc.Editor_InAppIDs, desc.Steam_InAppIDs, desc.WinRT_MicrosoftStore_InAppIDs, desc.WP8_MicrosoftStore_InAppIDs,
				desc.BB10_BlackBerryWorld_InAppIDs, desc.iOS_AppleStore_InAppIDs, desc.OSX_OSXNative_InAppIDs,
				desc.Android_GooglePlay_InAppIDs, desc.Android_Amazon_InAppIDs, desc.Android_Samsung_InAppIDs,
				desc.Android_Xiaomi_InAppIDs, desc.Android_Soomla_InAppIDs };
			InAppPurchaseID[] ids = new InAppPurchaseID[0];
			foreach (InAppPurchaseID[] list in lists)
			{
				if (list != null && list.Length > 0)
				{
					ids = list;
					break;
				}
			}
			MainInAppAPI = new InAppAPI(ids);
			createdCallback(true);
			return MainInAppAPI;
		}

		// For tests only: the next Buy of a known product answers paid, once.
		public static void TestPayNextBuy()
		{
			payNextBuy = true;
		}
	}

	public class InAppAPI
	{
		private InAppPurchaseID[] ids;

		public InAppAPI(InAppPurchaseID[] ids)
		{
			this.ids = ids;
		}

		public int GetAppIndexForAppID(string inAppID)
		{
			for (int k = 0; k < ids.Length; k++)
			{
				if (ids[k].ID == inAppID)
					return k;
			}
			return -1;
		}

		public void GetProductInfo(InAppPurchaseGetProductInfoCallbackMethod callback)
		{
			InAppPurchaseInfo[] infos = new InAppPurchaseInfo[ids.Length];
			for (int k = 0; k < ids.Length; k++)
			{
				infos[k] = new InAppPurchaseInfo();
				infos[k].ID = ids[k].ID;
				infos[k].FormattedPrice = ids[k].CurrencySymbol + ids[k].Price.ToString("0.00", CultureInfo.InvariantCulture);
			}
			callback(infos, true);
		}

		public void Buy(string inAppID, InAppPurchaseBuyCallbackMethod callback)
		{
			bool paid = InAppPurchaseManager.payNextBuy && GetAppIndexForAppID(inAppID) != -1;
			if (paid)
				InAppPurchaseManager.payNextBuy = false;
			Debug.Log("Reign stand-in: buying " + inAppID + (paid ? ": paid (test)" : ": not paid"));
			callback(inAppID, paid ? "test-receipt-" + inAppID : null, paid);
		}

		// Every product answers not bought.
		public void Restore(InAppPurchaseRestoreCallbackMethod callback)
		{
			foreach (InAppPurchaseID id in ids)
				callback(id.ID, false);
		}

		// No purchase was ever interrupted here, so nothing is awarded.
		public void AwardInterruptedPurchases(InAppPurchaseAwardCallbackMethod callback)
		{
		}
	}
}
