/*
 * Pushes fog settings into global shader properties, either in Awake or in Start depending on
 * onAwake, so ordering against other scripts can be chosen.
 */
using UnityEngine;

[System.Serializable]
public class SetupFog : MonoBehaviour
{	
	public Color fogColor = Color.white;
	public float fogBase = -10f;
	public float fogHeight = 1f;
	public Texture fogTexture;
	public float fogUVMul = 1f;
	public bool onAwake;
	
    public virtual void Awake()
    {
        if (onAwake)
            Setup();
    }

    public virtual void Start()
    {
        if (!onAwake)
            Setup();
    }

    public virtual  void Setup()
    {
        // The UV scale is 0.008 times fogUVMul, e.g. fogUVMul 2 gives 0.016.
        Shader.SetGlobalFloat("_FogUV", 0.008f * fogUVMul);
        Shader.SetGlobalFloat("_FogMul", 1.3f);

        Shader.SetGlobalColor("_ColorFog", fogColor);
        Shader.SetGlobalFloat("_FogBase", fogBase);
        Shader.SetGlobalFloat("_FogHeight", fogHeight);
        Shader.SetGlobalTexture("_FogTexture", fogTexture);
    }
}
