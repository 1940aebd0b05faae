using System;
using System.Text;

/// <summary>
/// Text helpers of the cloud save: Base64 of the UTF-8 bytes, so any characters survive JSON and form fields.
/// </summary>
public class CloudSave_Utils
{
	public static string EncodeBase64(string s)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
	}

	public static string DecodeBase64(string s)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(s));
	}
}
