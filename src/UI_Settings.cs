/*
 * Shows the newsletter checkbox and its info only while a cloud-save session is logged in, and
 * passes checkbox changes both to the session field and to the server call. Deleting the save
 * takes two confirmation boxes in a row.
 */
using UnityEngine;
using System;
using Boo.Lang;

[Serializable]
public class UI_Settings : MonoBehaviour
{
    public CloudSave_Checkbox newsletterCheckbox;
    public GameObject newsletterInfo;

    public virtual void OnEnable()
    {
        if (CloudSave_UserSession.IsLoggedIn())
        {
            newsletterCheckbox.gameObject.SetActive(true);
            // Mirrors the session's stored choice, so the box opens in its current state.
            newsletterCheckbox.isChecked = CloudSave_UserSession.newsletter_agree;
            newsletterInfo.SetActive(true);
        }else
        {
            newsletterCheckbox.gameObject.SetActive(false);
            newsletterInfo.SetActive(false);
        }
    }

    public virtual void OnChangedSignToNewsletterCheckbox(bool signed)
    {
        CloudSave_UserSession.newsletter_agree = signed;
        MultiplayerWWW.SetNewsletterSetting(signed);
    }

    public virtual void OnDeleteSave()
    {
        // This box's answer goes to OnDeleteSaveConfirm1, which opens the second box. Only a yes
        // to both reaches the level load and the save clear.
        MessageBox.Show(Trl.Get("tDeleteSaveWarningInfo1"), true, false, new BoolCallable(OnDeleteSaveConfirm1));
    }

    public virtual void OnDeleteSaveConfirm1(bool yes)
    {
        if (yes)
            MessageBox.Show(Trl.Get("tDeleteSaveWarningInfo2"), true, true, new BoolCallable(OnDeleteSaveConfirm2));
    }


    public virtual void OnDeleteSaveConfirm2(bool yes)
    {
        if (yes)
        {
            Application.LoadLevel(LoadingLevel.levelMainMenu);
            Player.ClearSave(true);
        }
    }

}
