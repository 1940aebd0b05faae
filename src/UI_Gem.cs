/*
 * Shows the player's gem count, refreshed in Update at most once a second. AddGem and AddGold pass
 * their amounts straight to Player.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class UI_Gem : MonoBehaviour
{
	public TextMesh text;
	private float time;

	virtual public void Start()
	{
		text.text = string.Empty + Player.GetGems();
		time = Time.time + 1;
	}

    virtual public void AddGem(int a)
    {
        Player.AddGems(a);
    }

    virtual public void AddGold(int a)
    {
        Player.AddGold(a);
    }

    virtual public void Update()
    {
        if(time < Time.time)
        {
            time = Time.time + 1;
            text.text = string.Empty + Player.GetGems();
        }
    }

    virtual public void Main() { }
}
