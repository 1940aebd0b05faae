using UnityEngine;
using Boo.Lang;

/// <summary>
/// Offer of a rewarded video: its button is shown while a video can be watched; a click asks the
/// question in AdsManager's reward window, and once the video is watched to the end the reward is
/// given and told in the same window. amount is the gold, the gems or the number of the scroll
/// or potion given.
/// </summary>
[System.Serializable]
public class VideoReward : MonoBehaviour, ICallable
{
	public eVideoRewardType type;
	public int amount = 1;
	public eScroll scroll;
	public GameObject button;

	public virtual void Update()
	{
		if (button)
			button.SetActive(AdsManager.CanShowNextVideoReward());
	}

	public virtual void Click()
	{
		AdsManager.ShowVideoRewardViewQuestion(Trl.GetFormat("tVideoRewardQuestion_" + type, "" + amount, Trl.Get("tScroll_" + (int)scroll)), this);
	}

	// called by AdsManager when the video was watched to the end
	public object Call(object[] args)
	{
		if (type == eVideoRewardType.gold)
			Player.AddGold(amount);
		else if (type == eVideoRewardType.gem)
			Player.AddGems(amount);
		else
			Player.GetScrolls().AddScroll(scroll, amount);
		Player.SaveToDisk();
		AdsManager.ShowVideoRewardedMessage(Trl.GetFormat("tVideoRewarded_" + type, "" + amount, Trl.Get("tScroll_" + (int)scroll)));
		return null;
	}
}
