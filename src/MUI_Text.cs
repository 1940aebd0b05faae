using UnityEngine;
using System.Collections;

/// <summary>
/// The layout of a TextMesh: TextChanged and BreakNow break its text into lines of at most
/// lineLength characters (between words; the line breaks it has stay), Calculate sizes the
/// background to the text and StartBlinkTime blinks it. On a background of its own (no TextMesh),
/// Calculate has nothing left to size: the caller has sized it.
/// </summary>
[System.Serializable]
public class MUI_Text : MonoBehaviour
{
	public TextMesh text;						// this object's TextMesh when not set
	public int lineLength = 0;					// characters a line holds; 0 breaks no lines
	public Transform background;				// sized to the text by Calculate
	public Vector2 margin = new Vector2(0.3f, 0.2f);	// added to the text size for the background

	private TextMesh GetText()
	{
		if (!text)
			text = GetComponent(typeof(TextMesh)) as TextMesh;
		return text;
	}

	public virtual void TextChanged()
	{
		BreakNow();
	}

	public virtual void BreakNow()
	{
		if (GetText() && lineLength > 0)
			text.text = Break(text.text, lineLength);
	}

	public virtual void Calculate()
	{
		if (!GetText() || !background)
			return;
		Vector3 size = text.renderer.bounds.size / MUI_data.scale;
		Vector3 s = background.localScale;
		s.x = size.x + margin.x;
		s.y = size.y + margin.y;
		background.localScale = s;
	}

	public virtual void StartBlinkTime(float time)
	{
		if (GetText())
			StartCoroutine(Blink(text.renderer, time));
	}

	/// <summary>
	/// Breaks each line of s between words so that no line is longer than len characters, unless
	/// one word is.
	/// </summary>
	public static string Break(string s, int len)
	{
		string result = string.Empty;
		string[] lines = s.Split('\n');
		for (int i = 0; i < lines.Length; i++)
		{
			if (i > 0)
				result += "\n";
			string line = string.Empty;
			string[] words = lines[i].Split(' ');
			for (int w = 0; w < words.Length; w++)
			{
				if (w == 0)
					line = words[w];
				else if (line.Length + 1 + words[w].Length > len && line.Length > 0)
				{
					result += line + "\n";
					line = words[w];
				}
				else
					line += " " + words[w];
			}
			result += line;
		}
		return result;
	}

	/// <summary>
	/// Turns the renderer off and on four times a second for the given seconds, then back as it was.
	/// </summary>
	public static IEnumerator Blink(Renderer r, float time)
	{
		bool wasEnabled = r.enabled;
		float end = Time.time + time;
		while (r && Time.time < end)
		{
			r.enabled = !r.enabled;
			yield return new WaitForSeconds(0.25f);
		}
		if (r)
			r.enabled = wasEnabled;
	}
}
