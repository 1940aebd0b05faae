
/// <summary>
/// The signed-in cloud account, filled by CloudSave_Controller on sign-in; account id 0 means signed out.
/// </summary>
public class CloudSave_UserSession
{
	[System.NonSerialized] public static uint logged_account_id = 0;
	// token of the sign-in, sent with account_id in every request to the service
	[System.NonSerialized] public static string logged_session = string.Empty;
	[System.NonSerialized] public static uint logged_clan_id = 0;
	[System.NonSerialized] public static string logged_player_name = string.Empty;
	[System.NonSerialized] public static string logged_clan_tag = string.Empty;
	[System.NonSerialized] public static bool newsletter_agree = false;
	// skus granted to the account on the server (';' separated), handed out by IAPManager.CheckAddItemsFromCloud
	[System.NonSerialized] public static string add_sku_items = string.Empty;

	public static bool IsLoggedIn()
	{
		return logged_account_id != 0;
	}
}
