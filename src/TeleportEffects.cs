/*
 * Once per second, shows one effect object for each remaining teleport slot and the main effect
 * while any slot is free. In multiplayer, everything is hidden when the parent Teleport is
 * inactive for the local side.
 */
using UnityEngine;

[System.Serializable]
public class TeleportEffects : MonoBehaviour
{
    public GameObject mainEffect;
    public GameObject[] effect;
    private float time;

    public virtual void Start()
    {
        time = 0;
    }

    public virtual void Update()
    {
        // Throttles the refresh to once per second.
        if (!(time <= Time.time))
            return;
        time = Time.time + 1f;

        bool isMultiplayerTeleportActive = true;
        if(MultiplayerGame.instance && transform.parent != null)
        {
            Teleport tp = transform.parent.gameObject.GetComponent(typeof(Teleport)) as Teleport;
            if(tp && !tp.IsMultiplayerTeleportActive()) isMultiplayerTeleportActive = false;
        }

        int teleCapacity = Teleport.GetCapacity();
        // With doubled army size each effect stands for two slots, so a capacity of 5 shows 2
        // effects; a capacity of exactly 1 is left unhalved.
        if (MultiplayerGame.instance && MultiplayerGame.instance.GetGameConfig().armySize2x && teleCapacity > 1)
            teleCapacity /= 2;
        for (int i = 0; i < effect.Length; i++)
            effect[i].SetActive(i < teleCapacity && isMultiplayerTeleportActive);
        mainEffect.SetActive(teleCapacity > 0 && isMultiplayerTeleportActive);
    }

    public virtual void Main()
    {}
}
