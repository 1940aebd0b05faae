using UnityEngine;

/// <summary>
/// A scroll or potion sold for gold in the base's shops: shows its price (the scroll's cost_gold)
/// and how many the player has; Buy takes the gold and adds one, or tells that gold is short.
/// </summary>
[System.Serializable]
public class UI_ShopItem : MonoBehaviour
{
	public eScroll id;
	public TextMesh priceText;
	public TextMesh countText;

	public virtual void OnEnable()
	{
		UpdateText();
	}

	public virtual void UpdateText()
	{
		priceText.text = "" + ScrollsParam.Get(id).cost_gold;
		countText.text = "" + Player.GetScrolls().GetScrollAmount(id);
	}

	public virtual void Buy()
	{
		int price = ScrollsParam.Get(id).cost_gold;
		if (Player.GetGold() < price)
		{
			MessageBox.Show(Trl.Get("tNotEnoghGold"));
			return;
		}
		Player.AddGold(-price);
		Player.GetScrolls().AddScroll(id, 1);
		Player.SaveToDisk();
		UpdateText();
	}
}
