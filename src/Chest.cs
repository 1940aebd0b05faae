/*
 * Holds a chest's contents, grants them when a unit reaches it, and records removed chests for
 * saving. Check finds a nearby chest and calls Get, which gives scrolls and gold to the
 * single-player mission or, in multiplayer, to the multiplayer mission and sends a network
 * message. Remote peers reach the same chest through OnRemoteChestOpened. Remove stores the
 * chest's packed cell in the static removed list and destroys it, and the save string round-trips
 * that list.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Chest : MonoBehaviour
{
	[System.NonSerialized]
	public static int[] removed;
	[System.NonSerialized]
	public static int removedNum;
	
	public eScroll scroll = 0;
	public int scrollCount = 1;
	
	public eScroll scroll2 = 0;
	public int scroll2Count = 0;
	
	public int goldMin;
	public int goldMax;
	
	public string playDialog = "";
	public MissionLogic forceLogic;
	public bool allowNonHeroPickup = false;
	public GameObject[] toggleObjects;
	public bool allowNeighbourPickup = false;
	
	private static Chest[] chests;
	
	public void Awake()
	{
		// Clearing the cache makes Check and OnRemoteChestOpened rescan the scene. Since every
		// chest's Awake zeroes removedNum, LoadFromString must run after all chests have woken.
		chests=null;
		// Removed positions are kept in a list of 16 entries, grown by Remove.
		if(removed == null) removed = new int[16];
		removedNum = 0;
	}
	
	public IEnumerator Start()
	{
		yield return null; yield return null; yield return null;
		
		if( Skirmish.skirmish )
			FillRandom(true);
		else if( MultiplayerGame.instance )
			FillRandom(false);
	}
	
	public void FillRandom(bool skirmish)
	{
		if(skirmish)
		{
			// Integer Random.Range excludes its maximum: three times in four the scroll is 1 to
			// 15, otherwise it is 1 to 18.
			scroll = (eScroll)Random.Range(1,Random.Range(0,4)!=0 ? 16 : 19);
			int dif = Skirmish.difficulty;
			// With difficulty 1, scrollCount is 2 or 3, scroll2Count is 1 to 4, and gold rolls 50
			// to 129.
			scrollCount = Random.Range(1+dif,3+dif);
			scroll2Count = Random.Range(0+dif,4+dif);
			if( scroll2Count>0 ) scroll2 = (eScroll)Random.Range((int)eScroll.healing_50,(int)eScroll.reg_20+1);
			else scroll2 = eScroll.none;
			
			goldMin = 20 + dif*30;
			goldMax = 100 + dif*30;
		}
		else	// multiplayer
		{
			int baseCount = Random.Range(0,2);
			
			scroll = (eScroll)Random.Range(1,Random.Range(0,2)!=0 ? 16 : 19);
			// scroll2Count is at least 1 when baseCount is 0, and scrollCount is at least 1
			// otherwise, so one of the two counts is always positive.
			scrollCount = Random.Range(baseCount,Random.Range(2,5));
			scroll2 = (eScroll)Random.Range((int)eScroll.healing_50,(int)eScroll.reg_20+1);
			scroll2Count = Random.Range(baseCount>0?0:1,Random.Range(2,5));
			
			goldMin = 40 + Random.Range(20,100);
			// Setting goldMax one above goldMin makes the roll in Get return exactly goldMin,
			// between 60 and 139.
			goldMax = goldMin +1;
		}
	}
	
	public static void ToggleGameObjects(Chest c)
	{
		if( c.toggleObjects!=null && c.toggleObjects.Length > 0 )
		{
			foreach(GameObject o in c.toggleObjects)
			{
				o.SetActive( !o.activeSelf );
			}
		}
	}
	
	public void Get(bool hero)
	{
		// Non-heroes only get a message unless the chest has forced logic or allows them to pick
		// it up.
		if( !hero && !this.forceLogic && !allowNonHeroPickup )
			MessageBox.Show( Trl.Get("tChestHeroInfo") );
		else
		{
			FightManager.DisableNextUndo();
			
			if( forceLogic ) forceLogic.StepLogicFromChest(this);
			
			int gold=Random.Range(goldMin,goldMax);
			// The reward window opens only when there is a scroll or gold to show.
			if( scroll!=eScroll.none || scroll2!=eScroll.none || gold > 0 ) UI_Chest.Open(this,gold,false);
			
			if( MultiplayerGame.instance )
			{
				if( scroll != eScroll.none )
					MultiplayerMission.AddChestScroll( (int)scroll, scrollCount );
				
				if( scroll2 != eScroll.none && scroll2Count>0 )
					MultiplayerMission.AddChestScroll( (int)scroll2, scroll2Count );
				
				if( gold>0 )
					MultiplayerMission.AddChestGold( gold );
				
				// Peers find this chest by its cube coordinates and apply the exact contents
				// rolled here.
				MultiplayerGame.instance.SendChestOpened(Party.GetLocalPlayerParty(),
						Map.World2Cube(transform.position), (int)scroll,scrollCount, (int)scroll2,scroll2Count, gold );
			}
			else
			{
				if( scroll != eScroll.none )
				{
					Mission.AddScroll( scroll, scrollCount );
					UI_ScrollsWindow.UpdateButtons();
				}
				
				if( scroll2 != eScroll.none && scroll2Count>0 )
				{
					Mission.AddScroll( scroll2, scroll2Count );
					UI_ScrollsWindow.UpdateButtons();
				}
				
				if( gold>0 )
					Mission.AddGold(gold);
			}
			
			StartCoroutine( LateRemove(false) );
		}
	}
	
	public IEnumerator LateRemove(bool remote)
	{
		// In single player, removal waits for the chest window to close; in multiplayer there is
		// no yield, so Remove runs during StartCoroutine.
		if( !MultiplayerGame.instance )
			while(UI_Chest.IsVisible()) yield return null;
		
		if( !remote )
		{
			FightManager.ClearUndoMove();
			
			if(playDialog!="") Dialogue.Show(playDialog);
		}
		
		Remove(this);
	}
	
	public static void OnRemoteChestOpened(eParty party, Vector3 pos, int scroll, int scrollCount, int scroll2, int scroll2Count, int gold)
	{
		// A chest matches when its cube coordinates lie within about 0.7 of pos.
		if(chests == null) chests = FindObjectsOfType(typeof(Chest)) as Chest[];
		if(chests == null || chests.Length<1) return;
		
		for(int i=0;i<chests.Length;i++)
			if( chests[i] && Vector3.SqrMagnitude( Map.World2Cube(chests[i].transform.position)-pos ) < 0.5f )
			{
				chests[i].OnRemoteChestOpened2(party, scroll, scrollCount, scroll2, scroll2Count, gold );
				return;
			}
		
		Debug.LogError("Chest not fount at "+pos.x+","+pos.y+","+pos.z);
	}
	
	public void OnRemoteChestOpened2(eParty party, int _scroll, int _scrollCount, int _scroll2, int _scroll2Count, int gold)
	{
		if( forceLogic ) forceLogic.StepLogicFromChest(this);
		
		scroll = (eScroll)_scroll;
		scrollCount = _scrollCount;
		scroll2 = (eScroll)_scroll2;
		scroll2Count = _scroll2Count;
		
		// Setting the range to gold and gold+1 pins any later roll to the received amount.
		goldMin = gold;
		goldMax = gold+1;
		
		if(scroll!=eScroll.none || scroll2!=eScroll.none || gold > 0) UI_Chest.Open(this,gold,true);
		
		if( scroll != eScroll.none && scrollCount > 0 )
			MultiplayerMission.AddChestScroll( (int)scroll, scrollCount );
		
		if( scroll2 != eScroll.none && scroll2Count>0 )
			MultiplayerMission.AddChestScroll( (int)scroll2, scroll2Count );
		
		if( gold>0 )
			MultiplayerMission.AddChestGold( gold );
		
		StartCoroutine( LateRemove(true) );
	}
	
	public static void Check(Vector3 pos, bool hero)
	{
		if(chests == null) chests = FindObjectsOfType(typeof(Chest)) as Chest[];
		if(chests == null || chests.Length<1) return;
		
		// Only the first chest in range opens: about 4.9 units away, or about 5.5 with neighbour
		// pickup.
		for(int i=0;i<chests.Length;i++)
			if(chests[i])
			{
				int maxSqrDistance = 24;
				if(chests[i].allowNeighbourPickup) maxSqrDistance = 30;
				
				if(  Vector3.SqrMagnitude( chests[i].transform.position-pos ) < maxSqrDistance )
				{
					chests[i].Get(hero);
					break;
				}
			}
	}
	
	public static int ReducePos(Vector3 pos)
	{
		// Positions become 5 unit cells packed as x*200+z; (12,0,27) gives cells 2 and 5, so 405.
		int x = (int)(pos.x/5);
		int z = (int)(pos.z/5);
		return (x*200)+z;
	}
	
	public static void Remove(Chest c)
	{
		if(removed == null)
		{
			removed = new int[16];
			removedNum = 0;
		}
		
		// The list doubles when full, so every removal is kept for the save.
		if(removedNum == removed.Length) System.Array.Resize(ref removed, removed.Length*2);
		removed[ removedNum ] = ReducePos(c.transform.position);
		removedNum++;
		
		// ChestDisabled is looked for on the chest, then on its children, then on its parent's
		// children.
		ChestDisabled disabled = c.gameObject.GetComponent<ChestDisabled>();
		if( !disabled ) disabled = c.gameObject.GetComponentInChildren<ChestDisabled>();
		if( !disabled && c.transform.parent ) disabled = c.transform.parent.gameObject.GetComponentInChildren<ChestDisabled>();
		
		if(disabled) disabled.Activate();
		
		ToggleGameObjects(c);
		
		Destroy(c.gameObject);
	}
	
	public static string GetSaveString()
	{
		// Two removals at cells 405 and 610 give 2@405@610@.
		string s = "" + removedNum + "@";
		for(int i=0;i<removedNum;i++)
			s = s + removed[i] + "@";
		
		return s;
	}
	
	public static void LoadFromString(string str)
	{
		if(removed == null) removed = new int[16];
		// The count is reset so that each Remove below re-records its cell; cells with no matching
		// chest are dropped.
		removedNum = 0;
		
		string[] fields = str.Split('@');
		// The empty field after the final @ is never read, because only count cells are parsed.
		int count = int.Parse( fields[0] );
		if(count == 0) return;
		Chest[] chests = FindObjectsOfType(typeof(Chest)) as Chest[];
		if(chests==null) return;
		
		for(int i=0;i<count;i++)
		{
			int cell = int.Parse( fields[i+1] );
			for(int j=0;j<chests.Length;j++)
				if( chests[j] && cell == Chest.ReducePos(chests[j].transform.position) )
					Remove(chests[j]);
		}
	}
}
