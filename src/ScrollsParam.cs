/*
 * Lazily loads a prefab from Resources on first use, keeps it across scene loads, and serves it as
 * the single lookup of ScrollParam settings by scroll id. InitLocal collects the ScrollParam
 * components on the prefab's direct children.
 */
using UnityEngine;

[System.Serializable]
public class ScrollsParam : MonoBehaviour
{
	private ScrollParam[] scrollParams;		
	static private ScrollsParam instance;
	
    // true if app was destroyed
    static private bool destroyed = false;
	
	public static ScrollParam Get( eScroll id)
	{
        if (!instance)
            Init();
		
		// Linear search; returns null when no child has the id, and the first match when several
		// do.
		foreach( ScrollParam param in instance.scrollParams)
		{
			if( param.id == id)
				return param;
		}		
		return null;
	}	
	
    public void OnDestroy()
    {
    }

    public static bool IsDestroyed()
    {
        return destroyed;
    }
	
    public static void Init()
    {	
        if( instance )  return;

        if (IsDestroyed()) {
            Debug.LogError("ScrollsParam.Init called after destroyed");
            return;
        }

		GameObject go = Instantiate(Resources.Load("_PARAMETERS/ScrollsParam")as GameObject)as GameObject;
        DontDestroyOnLoad( go);

		instance = (ScrollsParam)go.GetComponent(typeof(ScrollsParam));
		instance.InitLocal();
    }

    void InitLocal()
    {        
        // count children
        var count = 0;
        // Two passes over direct children only: one counts ScrollParam components to size the
        // array, the second fills it in child order.
        foreach (Transform t in transform)
        {
            if ((ScrollParam)t.GetComponent(typeof(ScrollParam))) count++;
        }

        if (count == 0)
            Debug.LogError("Missing ScrollParam children in ScrollsParam object");

        scrollParams = new ScrollParam[count];

        // collect  
        count = 0;            // we track if child has ScrollParam Component, use it as current index
        foreach (Transform t in transform)
        {
            var sp = (ScrollParam)t.GetComponent(typeof(ScrollParam));
            if (sp) 
            {
                scrollParams[count] = sp;
                count++;
            }
        }
    }
}
