/*
 * Removes its object at Awake unless TestingHelper reports a test account and test_build is true.
 */
using UnityEngine;

[System.Serializable]
public class DevelopmentOnly : MonoBehaviour {
	public bool editor = true;
	public bool test_build = true;
	public void Awake () {
		var del = true;
		if (TestingHelper.instance && TestingHelper.instance.IsTestAccount() && test_build) del = false;
		if (del) Destroy(gameObject);
	}
}
