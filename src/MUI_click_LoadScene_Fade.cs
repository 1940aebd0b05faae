/*
 * On Click fades the screen out, then loads sceneName through LoadingLevel, optionally showing a
 * full-screen ad first.
 */
using System;
using System.Collections;
using UnityEngine;


[Serializable]
public class MUI_click_LoadScene_Fade : MonoBehaviour
{
    public string sceneName = string.Empty;
    public float fadeTime = 1;
    bool busy;
    public bool showFullScreenAd;
    public virtual void Click() => StartCoroutine(LateLoad());
    public virtual void SetSceneToLoad(string s) => this.sceneName = s;
    public virtual System.Collections.IEnumerator LateLoad()
    {
        // busy blocks repeat clicks only during the fade; with fadeTime 0 there is no guard.
        if (busy)
            yield break;
        if (fadeTime > 0)
        {
            busy = true;
            MUI_Fade.Out(fadeTime);
            // Loading begins 0.05 s early, e.g. after 0.95 s for a 1 s fade.
            yield return new WaitForSeconds(fadeTime - 0.05f);
            busy = false;
        }
        if (showFullScreenAd)
            AdsManager.ShowFullScreen();
        LoadingLevel.LoadLevel(sceneName, false);
    }
}
