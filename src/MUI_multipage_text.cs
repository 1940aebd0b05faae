using UnityEngine;

[System.Serializable] 
public class MUI_multipage_text : MonoBehaviour
{
	public int maxLines = 12;
	
	public bool activateOnStart = false;	// activate the text on start
	public bool resetOnOpen = false;		// reopen to the beginning of the lines	
	
	public bool closeOnEnd = false;			// close up when at last page and next pmust be pressed	
	public bool translate = false;			// translate MUI_TextData	

	public GameObject buttonClose;
	public GameObject buttonNext;			// the next button	
	public GameObject buttonPrev;			// the prev. button	
	
	public TextMesh  text;					// the textbox 
	
	private string[] lines;					// all lines
	
	private int lineToShow;					// number of lines that are already showed	
	private System.Collections.Generic.Stack<int> pageStarts = new System.Collections.Generic.Stack<int>();	// first line of each page shown, the current one on top
	
	private bool textPosOrgInitialized = false;
	private Vector3 textPosOrg;				// original position
	private TextAnchor anchorOrg;
	private TextAlignment alignmentOrg;
	
	public virtual void Awake()
	{
		// find text-prefab if not defined
		if (!text)
			text = GetComponent(typeof(TextMesh)) as TextMesh;
	}
	
	public virtual void Start()
	{
		// if the text is allready defined in the text prefab, activate it!
		if (activateOnStart)
			SetTextInternal(text.text);
	}
	
	/// <summary>
	/// With resetOnOpen, reopening starts again at the first line; before any text is set it waits
	/// for PrepareText.
	/// </summary>
	public virtual void OnEnable()
	{
		// if we need to reset the text to the beginning, or wait for the PrepareText()
		if (resetOnOpen)
		{
			lineToShow = 0;
			if (lines != null)
				ShowLines();
		}
	}

	// this is needed, when the lines need to be prepared by the script  
	public virtual void PrepareText(string t)
	{
		if (!text)
			text = gameObject.GetComponent(typeof(TextMesh)) as TextMesh;
		
		SetTextInternal(t);
	}
	
	public virtual void CloseNow()
	{
		gameObject.SetActive(false);
	}
	
	private void ShowLines()
	{
		// cut away the stuff, that is not needed 
		string newLines = string.Empty;
		int pos;
		bool hasCenter = false;
		
		// A page ends after at most maxLines lines or at the end of the text. With 30 lines,
		// lineToShow 24 and maxLines 12, len is 30.
		int len = Mathf.Min(lines.Length, lineToShow+this.maxLines);
		bool pageBreak = false;
		
		// Pages may end early at a page break or the end of the text, so Prev returns to the kept starts.
		if (lineToShow == 0)
			pageStarts.Clear();
		pageStarts.Push(lineToShow);
		
		int i;
		for (i=lineToShow; i<len; i++)
		{
			// A blank line at the start or end of a page is dropped so the page does not open or
			// close with a gap.
			if ((i == lineToShow || i == len-1) && this.IsEmpty(lines[i]))
				continue;
			if (lines[i] == "<page_break>") 
			{
				if (i > lineToShow)
				{
					// Step past the marker so the next page does not begin with it.
					i++;
					break;
				}
				else
					pageBreak = true; // beginning of page
			}
			else
			{
				if ((pos = lines[i].IndexOf("<center>")) >= 0)
				{
					lines[i] = lines[i].Substring(0, pos) + lines[i].Substring(pos + "<center>".Length);
					hasCenter = true;
				}
	
				// A newline goes only between shown lines, never after a leading page break.
				if (i != lineToShow && !pageBreak)
					newLines += "\n";
				pageBreak = false;
				
				newLines += lines[i];
			}
		}

		lineToShow = i;
		
		text.text = newLines;
		
		// The original anchor, alignment and position are captured once, so a later page without
		// <center> can restore them.
		if (!textPosOrgInitialized)
		{
			textPosOrgInitialized = true;
			textPosOrg = text.gameObject.transform.localPosition;
			anchorOrg = text.anchor;
			alignmentOrg = text.alignment;
		}
		
		text.anchor = hasCenter ? TextAnchor.UpperCenter : anchorOrg;
		
		float x = hasCenter ? 0 : textPosOrg.x;
		Vector3 v = text.gameObject.transform.localPosition;
		v.x = x;
		text.gameObject.transform.localPosition = v;
		
		text.alignment = hasCenter ? TextAlignment.Center : alignmentOrg;
		
		// only show "next" if there are more lines to show 
		buttonNext.SetActive(false);
		// Close appears only on the last page.
		if (lineToShow < lines.Length)
			buttonNext.SetActive(true);
		if (buttonClose)
			buttonClose.SetActive(lineToShow >= lines.Length);
		
		if (buttonPrev)
			buttonPrev.SetActive(pageStarts.Count > 1);
	}
	
	public virtual void Next()
	{
		if (lineToShow < lines.Length)
			ShowLines(); 
		else
		if (closeOnEnd)
			this.CloseNow();
	}
	
	public virtual void Prev()
	{
		// lineToShow already points past the current page, so go back to the start of the page
		// before it (the first page stays).
		if (pageStarts.Count > 1)
			pageStarts.Pop();
		lineToShow = pageStarts.Pop();
		ShowLines();
	}
	
	/// <summary>
	/// Breaks the text into lines (the text's "BreakNow") and shows the first page; the close button
	/// waits for the last page.
	/// </summary>
	private void SetTextInternal(string t)
	{
		if (translate)
			t = Trl.Get(t);
		text.text = t.Replace("\r", "");
		text.gameObject.SendMessage("BreakNow", SendMessageOptions.DontRequireReceiver);
		lines = text.text.Split('\n');
		lineToShow = 0;
		if (buttonClose)
			buttonClose.SetActive(false);
		ShowLines();
	}
	
	private bool IsEmpty(string s)
	{
		return s.Trim().Length == 0;
	}
	
}
