/*
 * Shows one scroll or potion icon with its count, tints it when multiplayer rules block it, and on
 * click either shows the blocking message or starts its use through ScrollManager.Phase1.
 * SetScroll must run first: it stores the id and the params that GetDisabledMsg uses for the item
 * name and the list checks. An empty message means the item is usable.
 */
using System;
using UnityEngine;

[Serializable]
public class ScrollIcon : MonoBehaviour
{
	public TextMesh text;
	public Color colorDisabled;

	private eScroll id;
	private ScrollParam sp;
	private float time;


	public virtual void SetScroll (eScroll scroll)
	{
		id = scroll;
		// Cleared so that, when neither player nor mission has scrolls, the icon keeps its old
		// material instead of using stale params.
		sp = null;
		text.gameObject.SetActive(true);
		Scrolls scrolls = Player.GetScrolls();
		if( scrolls != null)
		{
			sp = ScrollsParam.Get(id);
		}
		else
		{
			scrolls = Mission.GetScrolls();
			if(scrolls != null)
			{
				sp = ScrollsParam.Get(id);
			}
		}

		if( sp)
		{
			renderer.material = ScrollsParam.Get(id).icon;
			// GetDisabledMsg is called here only after id and sp are set, so the tint reflects
			// this scroll.
			if( renderer.material && GetDisabledMsg().Length > 0 )
				renderer.material.color = colorDisabled;
		}
	}

	public virtual void SetScrollNum (int count)
	{
		// A count of 3 shows "3".
		text.text = string.Empty + count;
	}

	public virtual void Click()
	{
		string disabledMsg = GetDisabledMsg();
		if( disabledMsg.Length > 0 )
		{
			// Returns before Phase1, so a blocked item is never used.
			UI_Multiplayer.MessageInfo( disabledMsg, 3, true );
			return;
		}
		ScrollManager.Phase1( (int)id );	
	}

	public virtual string GetDisabledMsg()
	{
		// Without a multiplayer game every item is usable.
		if( (bool)MultiplayerGame.instance)
		{
			if( MultiplayerGame.instance.GetGameConfig().useScrollsAndPotions != eMultiUseScrolls.none )
			{
				// The checks run in order (always, limited, army size, hidden start), and the
				// first match supplies the message.
				if( (bool)sp && IsDisabledScrollByMultiplayer_Always( id ) )
				{
					// Ids 101 to 198 count as potions; 100 and 199 fall to the scroll message.
					if( (int)id > 100 && (int)id < 199 )
					{
						return Trl.GetFormat("tNetPotionDisabledByMultiplayerFormat", sp.Name());
					}					
					else
					{
						return Trl.GetFormat("tNetScrollDisabledByMultiplayerFormat", sp.Name());
					}
				}
				if( (bool)sp && IsDisabledScrollByMultiplayer_limited( id ) )
				{
					if( (int)id > 100 && (int)id < 199 )
					{
						return Trl.GetFormat("tNetPotionDisabledByLimitedModeFormat", sp.Name());
					}					
					else
					{
						return Trl.GetFormat("tNetScrollDisabledByLimitedModeFormat", sp.Name());
					}
				}				
				if( (bool)sp && IsDisabledScrollByMultiplayer_limited_armySize2x( id ) )
				{
					if( (int)id > 100 && (int)id < 199 )
					{
						return Trl.GetFormat("tNetPotionDisabledByArmySize2xFormat", sp.Name());
					}					
					else
					{
						return Trl.GetFormat("tNetScrollDisabledByArmySize2xFormat", sp.Name());
					}
				}				
				if( MultiplayerMission.IsHiddenStartTurn() )
				{
					return Trl.Get("tNetScrollPotionNotAvailableInHiddenStart");
				}
				return string.Empty;
			}

			// Mode none blocks every item, even one whose sp is null.
			if( (int)id > 100 && (int)id < 199 )
			{
				return Trl.Get("tNetPotionDisabledBySessionConfig"); // MultiDisabled
			}			
			else
			{
				return Trl.Get("tNetScrollDisabledBySessionConfig"); // MultiDisabled
			}
		}
		return string.Empty;
	}

	public virtual bool IsDisabledScrollByMultiplayer_Always( eScroll s )
	{
		// A null list means nothing is disabled.
		if( MultiplayerGame.instance && MultiplayerConfig.disabledScrolls_always != null ) 
		{
			for( int i=0; i<MultiplayerConfig.disabledScrolls_always.Length; ++i )
			{
				if( s == MultiplayerConfig.disabledScrolls_always[i] )
				{
					return true;
				}
			}
		}
		return false;
	}
	public virtual bool IsDisabledScrollByMultiplayer_limited( eScroll s )
	{
		// Applies only in limited mode.
		if( MultiplayerGame.instance && (MultiplayerGame.instance.GetGameConfig().useScrollsAndPotions == eMultiUseScrolls.limited) && MultiplayerConfig.disabledScrolls_limited != null ) 
		{
			for( int i=0; i<MultiplayerConfig.disabledScrolls_limited.Length; ++i )
			{
				if( s == MultiplayerConfig.disabledScrolls_limited[i] )
				{
					return true;
				}
			}
		}
		return false;
	}
	public virtual bool IsDisabledScrollByMultiplayer_limited_armySize2x( eScroll s )
	{
		// Needs both limited mode and armySize2x.
		if( MultiplayerGame.instance && (MultiplayerGame.instance.GetGameConfig().useScrollsAndPotions == eMultiUseScrolls.limited) && (MultiplayerGame.instance.GetGameConfig().armySize2x) && MultiplayerConfig.disabledScrolls_limited_armySize2x != null ) 
		{
			for( int i=0; i<MultiplayerConfig.disabledScrolls_limited_armySize2x.Length; ++i )
			{
				if( s == MultiplayerConfig.disabledScrolls_limited_armySize2x[i] )
				{
					return true;
				}
			}
		}
		return false;
	}

}
