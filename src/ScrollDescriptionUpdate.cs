/*
 * On Awake, replaces this object's TextMesh text with the description that ScrollParam builds from
 * it, but only if both are present.
 */
using UnityEngine;

[System.Serializable]
public class ScrollDescriptionUpdate : MonoBehaviour
{
	public eScroll scroll;
	public virtual  void  Awake (){
		TextMesh textMesh = (TextMesh) gameObject.GetComponent(typeof(TextMesh));
		ScrollParam scrollParam = ScrollsParam.Get(scroll);
		if (textMesh != null && scrollParam != null) textMesh.text = scrollParam.GetScrollDescription(textMesh.text);
	}
	
	
	public virtual  void  Main (){}
}
