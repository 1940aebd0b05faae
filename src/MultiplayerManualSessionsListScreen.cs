/*
 * Shows joinable sessions from the master server's host list in a fixed pool of rows cloned from a
 * template. FillHostsFromMasterServer copies only hosts that are not full and not banned from
 * joining, and records the list size and fetch state. Update compares those with the live values
 * and refills on any change. FillHosts writes hosts from firstHostIndex onward into the rows.
 * Dragging or holding a scroll button builds up distance in StepScroll, which moves one row at a
 * time through ScrollLines; scrolling past the last host asks the master for more. Clicking a row
 * passes that host's localUID to the session.
 */
using UnityEngine;
using System.Collections.Generic;
using HomeNet;

[System.Serializable]
public class MultiplayerManualSessionsListScreen : MonoBehaviour {
	public MultiplayerSession session;	
	public GameObject firstLine;
	public GameObject nextLine;
	/// <summary>
	/// Number of row clones that InitLines creates.
	/// </summary>
	public int maxLinesCount = 8;
	public int getMaxSessionsCount = 10;
	public float scrollSpeed = 5;
	public bool scaleScrollSpeed;
	public GameObject buttonScrollUp;
	public GameObject buttonScrollDown;
	public GameObject infoNoSession;
	public GameObject buttonSearchAgain;
	/// <summary>
	/// Master-list size and fetch state seen at the last refill; Update compares the live values
	/// against them to detect changes.
	/// </summary>
	private int lastHostsFromMasterCount;
	private bool lastGettingHostsFromMaster;
			
	private int firstHostIndex;
	private List<NetSessionInfo> hosts = new List<NetSessionInfo>();
	private List<MultiplayerManualSessionLine> lines;
	/// <summary>
	/// Vertical distance between two rows, used as the scroll distance that moves the list by one
	/// row.
	/// </summary>
	private float lineSize;
	private float scrollSum;	
	/// <summary>
	/// Time.time when each scroll button started being held; 0 means not held.
	/// </summary>
	private float scrollUpPressTime;
	private float scrollDownPressTime;
	/// <summary>
	/// Set when scrolling down requested more hosts, so the next refill also advances one row and
	/// shows the new host.
	/// </summary>
	private bool scrollDownOnNewHost = false;
		
	public virtual void Start () {		
	}
	
	/// <summary>
	/// FillHosts creates the rows through InitLines on first use.
	/// </summary>
	public virtual void OnEnable () {
		scrollDownOnNewHost = false;
		FillHostsFromMasterServer();
		DebugLogHosts();
		FillHosts(0);
	}

    public virtual void Update () {		
		List<NetSessionInfo> masterHosts = MultiplayerSession.instance.GetListHostsFromMaster();
		if (masterHosts != null && (masterHosts.Count != lastHostsFromMasterCount || (MultiplayerSession.instance.IsGettingHostsFromMaster() != lastGettingHostsFromMaster))) {
			InitLines();
			FillHostsFromMasterServer();
			// The extra row step is applied once, after the refill that follows the request.
			if (scrollDownOnNewHost) {
				firstHostIndex++;
				scrollDownOnNewHost = false;
			}
			FillHosts(firstHostIndex);
		}
			
		StepScroll();
	}
	
	public virtual void InitLines () {
		// Rows are created only once; later calls return at once.
		if (lines != null)
			return;
		
		Vector3 lineOffset = Vector3.zero;
		// Row spacing is the y distance from the first row's first text to nextLine. Its sign sets
		// which way the clones stack, and lineSize keeps its magnitude.
		float lineHeight = nextLine.transform.position.y - ((MultiplayerManualSessionLine)firstLine.GetComponent(typeof(MultiplayerManualSessionLine))).infoLine1.gameObject.transform.position.y;
		lineSize = Mathf.Abs(lineHeight);
		
		lines = new List<MultiplayerManualSessionLine>();				
		GameObject newLine = null;
		for (int i = 0; i < maxLinesCount; i++) {
			newLine = (GameObject)Instantiate(firstLine, firstLine.transform.position + lineOffset, firstLine.transform.rotation);
			newLine.transform.parent = firstLine.transform.parent;
			newLine.transform.localScale = firstLine.transform.localScale;
			MultiplayerManualSessionLine infoLine = (MultiplayerManualSessionLine)newLine.GetComponent(typeof(MultiplayerManualSessionLine));
			// Each clone gets its row number as its parameter; OnClickLine treats its argument as
			// such a row number.
			infoLine.gameObject.SendMessage("MUI_SetParam", i);
			infoLine.gameObject.SetActive(false);			
			lines.Add(infoLine);
			
			lineOffset.y += lineHeight;
		}
		
		// Afterwards the template and nextLine are hidden, and the template loses its click
		// function and collider, so only clones remain usable.
		firstLine.SendMessage("MUI_SetFunction", string.Empty);
		Destroy(firstLine.GetComponent(typeof(BoxCollider)));
		
		firstLine.SetActive(false);
		nextLine.SetActive(false);
	}
			
	public virtual void FillHosts (int firstIndex) {		
		InitLines();
		
		firstHostIndex = firstIndex;
		// Clamped like the page in the lobby screen. With 8 rows, 10 hosts and a requested index
		// of 5, 10-5 < 8 gives index 2.
		if (firstHostIndex < 0)
			firstHostIndex = 0;
		
		if (hosts.Count - firstHostIndex < lines.Count)
			firstHostIndex = Mathf.Max(hosts.Count - lines.Count, 0);
		
		for (int i = 0; i < lines.Count; i++) {
			if (firstHostIndex + i >= hosts.Count)
				lines[i].gameObject.SetActive(false);
			else {				
				// Hosts need at least 4 custom params to be read; a row for such a host is left as
				// it was.
				if (hosts[firstHostIndex + i].customParams.Length < 4) {
					Debug.LogError("Invalid customParams in host");
				} else {										
					MultiplayerGameConfig gameConfig = MultiplayerSession.GetSessionConfigFromCustomParams(hosts[firstHostIndex + i].customParams[(int)eCustomParamsAssignment.GameConfig]);
																	
					string hostName = Trl.Get("tNetSessionsLabelHostName") + " " + MultiplayerConfig.AddClanToName(hosts[firstHostIndex + i].customParams[(int)eCustomParamsAssignment.HostName], gameConfig.localPlayerClanTag) + " - " + Trl.Get(Race.raceNames[(int)gameConfig.localPlayerRace]);					
					lines[i].infoLine1.text = hostName + "  *  " + MultiplayerStartGameScreen.GetSessionInfoLine(0, gameConfig, hosts[firstHostIndex + i].playersCount);
					lines[i].infoLine2.text = MultiplayerStartGameScreen.GetSessionInfoLine(1, gameConfig, hosts[firstHostIndex + i].playersCount) + "\n" + MultiplayerStartGameScreen.GetSessionInfoLine(2, gameConfig, hosts[firstHostIndex + i].playersCount);
					
					lines[i].infoLine1.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);
					lines[i].infoLine2.gameObject.SendMessage("TextChanged", SendMessageOptions.DontRequireReceiver);					
										
					lines[i].gameObject.SetActive(true);
				}
			}
		}
		
		UpdateScrollsAndInfo();
	}
	
	public virtual void UpdateScrollsAndInfo () {		
		// The scroll buttons show when hosts outnumber rows, or fill them exactly while the master
		// reports more. Down is enabled while hosts lie below the page, or at the end when more
		// can be fetched.
		if (hosts.Count > lines.Count || 
			(hosts.Count == lines.Count && MultiplayerSession.instance.HaveMoreHostsFromMaster())) {
			
			buttonScrollUp.SetActive(true);
			buttonScrollUp.SendMessage("SetEnabled", firstHostIndex > 0, SendMessageOptions.DontRequireReceiver);
			buttonScrollDown.SetActive(true);
			bool enableDown = false;
			if (firstHostIndex + lines.Count < hosts.Count ||
				(firstHostIndex + lines.Count == hosts.Count && MultiplayerSession.instance.HaveMoreHostsFromMaster()))
				enableDown = true;
			buttonScrollDown.SendMessage("SetEnabled", enableDown, SendMessageOptions.DontRequireReceiver);
		} else {
			buttonScrollUp.SetActive(false);
			buttonScrollDown.SetActive(false);
		}
		
		// The empty-list message and the search-again button appear only when there are no hosts
		// and no fetch is running.
		if (hosts.Count > 0 || MultiplayerSession.instance.IsGettingHostsFromMaster()) {
			if (infoNoSession != null)
				infoNoSession.SetActive(false);
			if (buttonSearchAgain != null)
				buttonSearchAgain.SetActive(false);
		} else {
			if (infoNoSession != null)
				infoNoSession.SetActive(true);
			if (buttonSearchAgain != null)
				buttonSearchAgain.SetActive(true);
		}
	}
		
	public virtual void StepScroll () {
		float scrollTop = 0;
		// Dragging supplies the scroll amount; a button held longer than 0.2 s overrides it with a
		// fixed speed per frame.
		if (MUI_Input.drag)
			scrollTop = MUI_Input.vDrag.y;
		
		BoolRef buttonDown = new BoolRef();
		buttonDown.val = false;
		buttonScrollUp.SendMessage("IsDown", buttonDown, SendMessageOptions.DontRequireReceiver);
		if (buttonDown.val) {			
			if (scrollUpPressTime == 0)
				scrollUpPressTime = Time.time;
			if (Time.time - scrollUpPressTime > 0.2f)
				scrollTop = -scrollSpeed * Time.deltaTime * 15;
		} else
			scrollUpPressTime = 0;
		
		buttonDown.val = false;
		buttonScrollDown.SendMessage("IsDown", buttonDown, SendMessageOptions.DontRequireReceiver);
		if (buttonDown.val) {
			if (scrollDownPressTime == 0)
				scrollDownPressTime = Time.time;
			if (Time.time - scrollDownPressTime > 0.2f)
				scrollTop = scrollSpeed * Time.deltaTime * 15;
		} else
			scrollDownPressTime = 0;
		
		// Any frame without scrolling discards the distance built up so far.
		if (scrollTop == 0)
			scrollSum = 0;
		else {
			float multiplier = 1.0f;
			if (scaleScrollSpeed)
				multiplier = 1 / MUI_data.scale;
			// Scaled by scrollSpeed and divided by screen height. Once the total exceeds one row,
			// the list moves a single row and lineSize is taken off, so the remainder carries
			// over.
			scrollSum += scrollTop * multiplier * scrollSpeed / MUI_Screen.height;
			if (Mathf.Abs(scrollSum) > lineSize) {
				// A row held under the pointer gets Up and is released, so a scroll does not end
				// as a click on that row.
				if (MUI_Input.MUIObject != null) {
					for (int i = 0; i < lines.Count; i++) 
						if (MUI_Input.MUIObject == lines[i].gameObject) {
							MUI_Input.MUIObject.SendMessage("Up", SendMessageOptions.DontRequireReceiver);
							MUI_Input.MUIObject = null;
							break;
						}
				}
				if (scrollSum < 0) {
					scrollSum += lineSize;
					ScrollLines(-1);
				} else {
					scrollSum -= lineSize;
					ScrollLines(1);
				}
			}
		}
	}
	
	public virtual void ScrollLines (int count) {
		// The new index is clamped like in FillHosts. If it did not change while scrolling down at
		// the end, more hosts exist and none are being fetched, a request is made instead.
		int newIndex = firstHostIndex + count;
		if (newIndex < 0)
			newIndex = 0;
		
		if (hosts.Count - newIndex < lines.Count)
			newIndex = Mathf.Max(hosts.Count - lines.Count, 0);
			
		if (newIndex != firstHostIndex)
			FillHosts(newIndex);
		else if (count > 0 && firstHostIndex + lines.Count == hosts.Count && MultiplayerSession.instance.HaveMoreHostsFromMaster() && !MultiplayerSession.instance.IsGettingHostsFromMaster()) {
			MultiplayerSession.instance.RequestMoreManualHostsFromMaster();
			scrollDownOnNewHost = true;
			UpdateScrollsAndInfo();
		}
	}
	
	public virtual void DebugLogHosts () {
		// The first two custom params are logged, each only when present.
		for (int i = 0; i < hosts.Count; i++)
			DevConsole.Log("Host: address=" + hosts[i].hostAddress + " gameName=" + (hosts[i].customParams.Length > 0 ? hosts[i].customParams[0] : string.Empty) + " comment=" + (hosts[i].customParams.Length > 1 ? hosts[i].customParams[1] : string.Empty));
	}
	
	public virtual void FillHostsFromMasterServer () {
		if (MultiplayerSession.instance == null)
			return;
		
		List<NetSessionInfo> listMasterHosts = MultiplayerSession.instance.GetListHostsFromMaster();
		
		lastHostsFromMasterCount = listMasterHosts == null ? 0 : listMasterHosts.Count;
		lastGettingHostsFromMaster = MultiplayerSession.instance.IsGettingHostsFromMaster();
				
		hosts.Clear();
		for (int i = 0; i < (listMasterHosts == null ? 0 : listMasterHosts.Count); i++) {
			// Full sessions and those the session says are banned from joining are left out.
			if (listMasterHosts[i].playersCount < listMasterHosts[i].maxPlayersCount) {
				if (MultiplayerSession.instance.IsSessionBannedFromJoin(listMasterHosts[i]))
					continue;
							
				hosts.Add(listMasterHosts[i]);
			}
		}
	}

	public virtual void OnClickLine (int idx) {		
		// The row number is turned into a host index on the current page before the bounds check.
		idx += firstHostIndex;
		if (idx < 0 || idx >= hosts.Count)
			return;
		
		session.OnSelectedManualHost(hosts[idx].localUID);
	}

	public virtual void OnSearchAgain () {
		if (MultiplayerSession.instance != null)
			MultiplayerSession.instance.OnJoinSessionFromStartScreen();
	}
	
	public virtual void OnBack () {
		session.OnBackFromManualSessionListScreen();		
	}
}
