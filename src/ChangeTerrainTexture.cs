/*
 * Swaps a terrain renderer between high and low detail materials to follow the fogFar setting.
 * Materials are loaded once into static arrays shared by all instances and indexed in step with
 * the hi and lo name lists. Update polls the setting every 1.31 seconds and calls Check only when
 * it differs from the last applied value.
 */
using System;
using UnityEngine;


[Serializable]
public class ChangeTerrainTexture : MonoBehaviour
{
    public string[] hi = new string[] { "Teren_desert", "Teren_green_base_human", "Teren_green_noWater", "Teren_green", "Teren_scorched" };
    public string[] lo = new string[] { "LOW_Teren_desert", "LOW_Teren_green_base_human", "LOW_Teren_green_noWater", "LOW_Teren_green", "LOW_Teren_scorched" };
    [NonSerialized]
    static Material[] matHi;
    [NonSerialized]
    static Material[] matLo;
    bool currentSettings = false;
    float time;
    public virtual void Awake()
    {
        if (matHi == null)
        {
            matHi = new Material[hi.Length];
            matLo = new Material[hi.Length];
            for (int a = 0; a < hi.Length; a++)
            {
                matHi[a] = Resources.Load("Terrain/" + hi[a]) as Material;
                matLo[a] = Resources.Load("Terrain/" + lo[a]) as Material;
            }
        }
        // Starts as the opposite of the setting, so the first poll always runs Check.
        currentSettings = !MUI_data.Get(eCheck.fogFar);
    }
    public virtual void Update()
    {
        if (time < Time.time)
        {
            time = Time.time + 1.31f;
            if (currentSettings != MUI_data.Get(eCheck.fogFar))
                Check();
        }
    }
    public virtual void Check()
    {
        currentSettings = MUI_data.Get(eCheck.fogFar);
        int i;
        if (MUI_data.Get(eCheck.fogFar))
        {
            for (i = 0; i < matLo.Length; i++)
            {
                // Matches by material name: with fogFar on, a material named lo[i] becomes
                // matHi[i]; a name in neither list leaves the material unchanged.
                if (this.renderer.sharedMaterial.name == lo[i])
                {
                    this.renderer.material = matHi[i];
                    return;
                }
            }
        }
        else
        {
            for (i = 0; i < matLo.Length; i++)
            {
                if (this.renderer.sharedMaterial.name == hi[i])
                {
                    this.renderer.material = matLo[i];
                    break;
                }
            }
        }
    }
}
