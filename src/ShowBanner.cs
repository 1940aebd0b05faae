using UnityEngine;

/// <summary>
/// Shows the ads banner while this object is active; AdsManager counts the requests, so each
/// OnEnable is paired with an OnDisable.
/// </summary>
[System.Serializable]
public class ShowBanner : MonoBehaviour
{
	public virtual void OnEnable()
	{
		AdsManager.OnShowBanner();
	}

	public virtual void OnDisable()
	{
		AdsManager.OnHideBanner();
	}
}
