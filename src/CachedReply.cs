/*
 * Holds one stored server reply with the account mail, action name and parameters that produced
 * it, plus a float time and an untyped object slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CachedReply
{
	public String logged_mail = String.Empty;
	
	public String action = String.Empty;
	public Dictionary<String,String> @params = new Dictionary<String,String>();
	
	public String reply = String.Empty;
	
	public float time;
	
	public object obj;

	public CachedReply() {}
	
	public CachedReply(String mail, String _action, Dictionary<String,String> _params,
						 String _reply, float _time)
	{
		logged_mail = mail;
		action = _action;
		// Entries are copied into this instance's own dictionary, so later edits to the caller's
		// dictionary do not reach it.
		foreach (KeyValuePair<String,String> param in _params)
			@params[param.Key] = param.Value;
		reply = _reply;
		time = _time;
	}
}
