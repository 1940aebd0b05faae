using UnityEngine;
using System;
/// <summary>
/// Data for one advertised app; the flags track install check, install state and whether the gold
/// reward was paid.
/// </summary>
[System.Serializable]
public class OfferWallItem
{
	public string id = "";
	public string bundleID = "";
	public string installLink = "";
	public string name = "";
	public string description = "";
	public string iconFile = "";

	public int    goldReward;
	public bool   installedCheckReceived;
	public bool   installed;	
	public bool   rewarded;
	public Texture iconTexture;	
	public bool iconTextureDownloadFailed;
	public bool wwwClick;
	public bool gyroscopeRequired;
}

[System.Serializable]
public class OfferTextureCache
{
	public string iconFile;	
	public Texture iconTexture;
	bool initialized;
	
	/// <summary>
	/// initialized is false on a fresh instance, so iconFile starts as an empty string rather than null.
	/// </summary>
	public OfferTextureCache()
	{
		if (initialized) return;
		iconFile = "";
		initialized = true;
	}
	
	/// <summary>
	/// iconFile is reset, then overwritten with the given file.
	/// </summary>
	public OfferTextureCache(string file, Texture texture)
	{
		if (!initialized)
		{
			iconFile = "";
			initialized = true;
		}
		iconFile = file;
		iconTexture = texture;
	}
}
