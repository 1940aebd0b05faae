/*
 * Serializable message from another player; the constructor gives the text and parameter fields
 * empty, non-null values and stamps add_date with the local time.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PlayerMessage
{
	public int id;
	
	public int type;
	
	public uint sender_id;
	
	public String sender_name;
	
	public String[] @params;
	
	public String message;
	
	public DateTime add_date;
	
	public PlayerMessage()
	{
		sender_name = String.Empty;
		@params = new String[0];
		message = String.Empty;
		add_date = DateTime.Now;
	}
}
