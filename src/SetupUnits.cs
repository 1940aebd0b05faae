/*
 * On Awake, assigns setParty to every Unit found up to three levels below this object and gives
 * its renderer the hex material for that party. The materials are loaded from Resources once into
 * a static array shared by all instances.
 */
using UnityEngine;

[System.Serializable]
public class SetupUnits : MonoBehaviour
{
	[HideInInspector] public static Material[] mat;

	public eParty setParty;

    public SetupUnits()
    {
        setParty = eParty.enemy;
    }

    public virtual  void Awake()
    {
        SetParty();
    }

    public virtual  void Init()
    {
        if (mat != null)
            return;

        var matPlayer = Resources.Load("Party/hexPlayer") as Material;
        var matEnemy = Resources.Load("Party/hexEnemy") as Material;
        var matNeutral = Resources.Load("Party/hexNeutral") as Material;
        var matFriend = Resources.Load("Party/hexFriend") as Material;
        var matRage = Resources.Load("Party/hexRage") as Material;
        var matNone = (Material)null;
        var matCreatureUnprovoked = Resources.Load("Party/hexCreatureUnprovoked") as Material;
        var matCreatureAggressive = Resources.Load("Party/hexCreatureAggressive") as Material;

        // The array is indexed by (int)setParty, so this order must follow the eParty values;
        // index 5 is deliberately a null material.
        mat = new Material[] { matPlayer, matEnemy, matNeutral, matFriend, matRage, matNone, matCreatureUnprovoked, matCreatureAggressive };
    }

    public virtual  void SetParty()
    {
        if (mat == null)
            Init();

        // A child without a Unit is searched one level deeper, and again once more, so units
        // nested three levels down are reached but deeper ones are not.
        foreach (Transform t in transform)
        {
            if ((Unit)t.GetComponent(typeof(Unit)))
            {
                ((Unit)t.GetComponent(typeof(Unit))).party = this.setParty;
                t.renderer.material = mat[(int)this.setParty];
            }
            else
            {
				//search a bit more
				foreach (Transform t2 in t) 
				{
					if ((Unit)t2.GetComponent(typeof(Unit)))
					{
						((Unit)t2.GetComponent(typeof(Unit))).party = this.setParty;					
						t2.renderer.material = mat[(int)this.setParty];
					}
					else
					{
						//search a bit more
						foreach (Transform t3 in t2) 
						{
							if ((Unit)t3.GetComponent(typeof(Unit)))
							{
								((Unit)t3.GetComponent(typeof(Unit))).party = this.setParty;							
								t3.renderer.material = mat[(int)this.setParty];
							}
						}
					}
				}
            }
        }
    }
}
