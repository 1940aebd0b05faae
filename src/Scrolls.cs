/*
 * Keeps the player's scroll inventory as an array of id/amount records that grows by one entry
 * whenever a new id is added. Adds, removals and copies outside of loading call
 * Player.RaiseChangesCounter. GetSave writes positive amounts to JSON keyed by enum name, and
 * LoadSave feeds them back through AddScroll with fromSave set, so loading adds to whatever is
 * already held. GetScrollsArray returns cloned records filtered by race availability through
 * ScrollsParam.
 */
using UnityEngine;

using Boo.Lang;
using JSON; 

[System.Serializable]
public class Scrolls
{	
	/// <summary>
	/// AddScroll merges into an existing entry, so each id appears at most once.
	/// </summary>
	protected ScrollData[] aSD;
	
	public Scrolls()
	{
		aSD = new  ScrollData[0];
	}
	
	public virtual int GetScrollAmount( eScroll id)
	{		
		foreach( var sd in aSD)
		{
			if( sd.id == id)
				return sd.amount;
		}		
		return 0;
	}
	
	public virtual void PrintDebug()
	{
	}
	
	public virtual void AddScroll( eScroll id, int amount)
	{
		AddScroll(id, amount, false);
	}
	
	// add new scroll
	public virtual void AddScroll( eScroll id, int amount, bool fromSave)
	{		
		//check existing
		foreach( ScrollData sd in aSD)
		{
            if (sd.id == id)
			{				
                sd.amount += amount;
                // Loading passes fromSave, so restoring a save does not count as a change.
                if(!fromSave)
                    Player.RaiseChangesCounter();
				PrintDebug();
				return;
			}
		}
		
		// create new	
		ScrollData[] oldScrolls = aSD;
		// The array is reallocated one element larger and the old entries are copied in, keeping
		// their order with the new id last.
		aSD = new ScrollData[ oldScrolls.Length + 1];
		
		
		int i = 0;
		for( i = 0; i < oldScrolls.Length; i++)
		{
			aSD[ i] = oldScrolls[ i];
		}
		aSD[ i] = new ScrollData();
		aSD[ i].id = id;
		aSD[ i].amount = amount;
		if(!fromSave)
			Player.RaiseChangesCounter();
		PrintDebug();
	}
	
	public virtual bool RemoveOneScroll( eScroll id)
	{	
		foreach( ScrollData sd in aSD)
		{
			// Entries stay in the array at amount 0; removing from an empty or unknown id returns
			// false.
			if( sd.id == id && sd.amount > 0)
			{
				sd.amount--;
				Player.RaiseChangesCounter();
				return true;
			}
		}
		return false;
	}
	
	//_______________________________________________________________________
	// SAVE
	public virtual JSONObject GetSave()
	{
		JSONObject jsonSaveObject = new JSONObject(JSONObject.Type.OBJECT);
		
		JSONObject scrollArrayJSON = new JSONObject(JSONObject.Type.ARRAY);
		
		for( int i = 0; i < aSD.Length; i++)
		{
			// Zero or negative amounts are not saved.
			if( aSD[ i].amount > 0)
			{
				JSONObject scrollJSON = new JSONObject(JSONObject.Type.OBJECT);	
				//n to string enum
				scrollJSON.AddField( "e", aSD[ i].id.ToString());
				scrollJSON.AddField( "v", aSD[ i].amount);
				scrollArrayJSON.Add( scrollJSON);
			}
		}
		jsonSaveObject.AddField( "aSD", scrollArrayJSON);		
		return jsonSaveObject;		
	}
	
	// load up
	public virtual void LoadSave( JSONObject jsonSave)
	{
		if( !jsonSave)
			return;
		
		var scrollArrayJSON = jsonSave.GetField( "aSD");
		if( scrollArrayJSON && scrollArrayJSON.type == JSONObject.Type.ARRAY)
		{
			for( int i = 0; i < scrollArrayJSON.list.Count; i++)
			{
				string enumString = null;
				int amount = 0;
				var scrollJSON = scrollArrayJSON.list[ i];
				scrollJSON.GetField( ref enumString, "e");
				scrollJSON.GetField( ref amount, "v");

				if( System.Enum.IsDefined( typeof( eScroll), enumString))
				{
					AddScroll( (eScroll)System.Enum.Parse(typeof(eScroll), enumString), amount,true);
				}
			}
		}
	}

    // copy
    public virtual ScrollData[] GetScrollsArray(bool includeNotAvailable)
    {
        int c = 0;
        foreach (ScrollData sd in aSD)
        {
			if (includeNotAvailable || ScrollsParam.Get(sd.id).IsAvailable())
                c++;
        }

        // Returns null rather than an empty array when nothing qualifies; CopyScrollsFrom checks
        // for this.
        if (c < 1)
            return null;

        ScrollData[] myScrollArray = new ScrollData[c];
        c = 0;
        foreach (ScrollData sd in aSD)
        {
			if (includeNotAvailable || ScrollsParam.Get(sd.id).IsAvailable())
            {
                // Copies are returned so callers cannot change this inventory's records.
                myScrollArray[c] = new ScrollData();
                myScrollArray[c].CloneFrom(sd);
                c++;
            }
        }
        return myScrollArray;
    }
	
	
	public virtual void CopyScrollsFrom( Scrolls s, bool includeNotAvailable)
	{
		if( s == null)
			return;
		
		ScrollData[] aSDs = s.GetScrollsArray(includeNotAvailable);
		// add
		if( aSDs != null)
		{
			foreach( ScrollData sd in aSDs)
				AddScroll(sd.id,sd.amount);
		}
	}

    public virtual void RemoveNegativeScrolls()
    {
        if (aSD == null)
            return;

        foreach(var sd in aSD)
        {
            // Negative amounts are clamped to 0; the entries themselves are kept.
            if (sd.amount < 0)
                sd.amount = 0;
        }
    }
}
