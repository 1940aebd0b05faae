/*
 * Serializable clan record whose constructor sets the four text fields to empty, so they start
 * non-null.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ClanInfo
{
	public uint clan_id;
	public String tag;
	public String name;
	public String public_www;
	public String private_www;
	public uint owner_id;
	
	public ClanInfo ()
	{
		tag = String.Empty;
		name = String.Empty;
		public_www = String.Empty;
		private_www = String.Empty;
	}
}
