/*
 * A map button for the mission named by id, which removes itself while that mission is locked and
 * draws attention while it is unplayed. OnEnable destroys the button when the mission has a
 * previous mission and the player holds neither one. If the player lacks the mission itself, the
 * button pulses and the map scrolls to it. Click passes id to the UI_MissionsSkirmish component
 * two levels up.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class MissionSkirmishButton : MonoBehaviour
{

    public string id;

    BoxCollider box;
    Vector3 scale;
    bool pulsing = false;

    public virtual void Start()
    {
        scale = this.transform.localScale;
    }

    public virtual void OnEnable()
    {
        if (!box)
            box = (BoxCollider)GetComponent(typeof(BoxCollider));

        this.renderer.enabled = true;
        if (box)
            box.enabled = true;

        string prev = MissionManager.GetPrevious(id);
        if (prev != string.Empty && !Player.HasMission(id) && !Player.HasMission(prev))
        {
            Destroy(this.gameObject);
            return;
        }

        if (!Player.HasMission(id))
        {
            pulsing = true;
            StartCoroutine(Scroll());
        }
    }

    public virtual System.Collections.IEnumerator Scroll()
    {
        // wait a frame for MUI
        yield return null;

        ZoomMap.LookAt(this.transform.localPosition);
    }


    public virtual void Update()
    {
        // The scale swings between 0.8 and 1.0 of the size cached in Start, about once every 1.57
        // seconds.
        if (pulsing)
            this.transform.localScale = scale * (0.9f + 0.1f * Mathf.Sin(Time.time * 4));
    }

    public virtual void Click()
    {
        UI_MissionsSkirmish ui = (UI_MissionsSkirmish)this.transform.parent.parent.GetComponent(typeof(UI_MissionsSkirmish));
        ui.OpenDescription(id);
    }

    public virtual void Main() { }
}
