/*
 * Renders the camera cam into a render texture, possibly scaled down, and shows it on a quad
 * through a colour-style material named by the current map. When no style or scaling applies, the
 * camera renders directly. Update rebuilds the setup when the colour or high-resolution option
 * changes. UpdateTexture picks the material and scale, replaces the texture and passes the scale
 * to MUI_Input.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorSetup : MonoBehaviour
{
	public GameObject quad;
	public Camera cam;

	private float resolution;

	private RenderTexture renderTexture;

	private bool updateTexture;

	private Light mapLight;

	[NonSerialized]
	public static ColorSetup instance;

	[NonSerialized]
	public static string noneSetupMaterial;

	private string currentMaterialName;

	/// <summary>
	/// Bitmask of the last applied options, 1 for colour setup and 2 for high resolution; Update
	/// compares it with the current options to detect a change.
	/// </summary>
	private int currentSettings;

	[NonSerialized]
	public static string[] colorSetupMaterials;

	public ColorSetup()
	{
		this.resolution = -1f;
		this.currentMaterialName = string.Empty;
	}

	static ColorSetup()
	{
		ColorSetup.noneSetupMaterial = "[none]";
		// Index 0 is the none entry, used when the map names no listed style.
		ColorSetup.colorSetupMaterials = new string[16]
		{
			ColorSetup.noneSetupMaterial,
			"COLOR_STYLE_1",
			"COLOR_STYLE_2",
			"COLOR_STYLE_3",
			"COLOR_STYLE_4",
			"COLOR_STYLE_5",
			"COLOR_STYLE_6",
			"COLOR_STYLE_7",
			"COLOR_STYLE_8",
			"COLOR_STYLE_9",
			"COLOR_STYLE_10",
			"COLOR_STYLE_11",
			"COLOR_STYLE_12",
			"COLOR_STYLE_13",
			"COLOR_STYLE_14",
			"COLOR_STYLE_15"
		};
	}

	public virtual void Awake()
	{
		ColorSetup.instance = this;
	}

	public virtual void OnEnable()
	{
		this.UpdateTexture();
	}

	public virtual void Update()
	{
		if (this.currentSettings != ((!MUI_data.Get(eCheck.ColorSetup)) ? 0 : 1) + ((!MUI_data.Get(eCheck.ColorSetupHighRes)) ? 0 : 2))
		{
			this.updateTexture = true;
		}
		if (this.updateTexture)
		{
			this.updateTexture = false;
			this.UpdateTexture();
		}
	}

	public virtual bool UpdateTexture()
	{
		// Without a map, sets the flag so every Update tries again until a map exists.
		if (!(bool)Map.instance)
		{
			this.updateTexture = true;
			return false;
		}
		if (!this.mapLight)
		{
			this.mapLight = (Light)Map.instance.GetComponentInChildren(typeof(Light));
		}
		this.currentMaterialName = Map.instance.colorSetupMaterial;
		this.currentSettings = ((!MUI_data.Get(eCheck.ColorSetup)) ? 0 : 1) + ((!MUI_data.Get(eCheck.ColorSetupHighRes)) ? 0 : 2);
		string materialName = ColorSetup.colorSetupMaterials[0];
		for (int i = 0; i < ColorSetup.colorSetupMaterials.Length; i++)
		{
			// The match ignores case, and the casing from this list is used for the resource path.
			if (string.Equals(Map.instance.colorSetupMaterial, ColorSetup.colorSetupMaterials[i], StringComparison.OrdinalIgnoreCase))
			{
				materialName = ColorSetup.colorSetupMaterials[i];
				break;
			}
		}
		if (!MUI_data.Get(eCheck.ColorSetupHighRes))
		{
			this.resolution = 1f;
		}
		else if (MUI_Screen.height <= 768 || Screen.dpi == 0)
		{
			this.resolution = 1f;
		}
		else
		{
			// On screens taller than 768 pixels, scales by dpi: 400 dpi gives 0.75, 800 dpi gives
			// 0.375 clamped to 0.5, and 200 dpi gives 1.
			this.resolution = Mathf.Clamp(300f / Screen.dpi, 0.5f, 1f);
		}
		bool useMaterial = MUI_data.Get(eCheck.ColorSetup);
		if (materialName == string.Empty || string.Equals(materialName, ColorSetup.noneSetupMaterial, StringComparison.OrdinalIgnoreCase))
		{
			useMaterial = false;
		}
		// With no style but a resolution below 1, a non-zero config value still forces the none
		// material so the lower resolution is used.
		if (!useMaterial && !(this.resolution >= 1f) && GameConfig.GetConfigValueAsInt("ColorSetupUseNoneTextureForScaling") != 0)
		{
			useMaterial = true;
			materialName = "none";
		}
		RenderTexture newTexture = null;
		Material material = null;
		if (useMaterial)
		{
			material = Resources.Load("COLOR_STYLE/" + materialName) as Material;
			if ((bool)this.renderTexture)
			{
				// The old texture is released before the replacement is allocated.
				this.renderTexture.Release();
				UnityEngine.Object.Destroy(this.renderTexture);
				this.renderTexture = null;
			}
			float scale = this.resolution;
			// Uses a 24-bit depth buffer; for example, 2048x1536 at scale 0.75 gives 1536x1152.
			newTexture = new RenderTexture((int)((float)MUI_Screen.width * scale), (int)((float)MUI_Screen.height * scale), 24);
			if (newTexture == null)
			{
				this.resolution = Mathf.Clamp(768f / (float)MUI_Screen.height, 0.4f, 1f);
				scale = this.resolution;
				newTexture = new RenderTexture((int)((float)MUI_Screen.width * scale), (int)((float)MUI_Screen.height * scale), 24);
			}
		}
		if (newTexture != null)
		{
			this.renderTexture = newTexture;
			this.renderTexture.filterMode = FilterMode.Bilinear;
			material.SetTexture("_MainTex", this.renderTexture);
			this.cam.targetTexture = this.renderTexture;
			this.cam.clearFlags = CameraClearFlags.SolidColor;
			this.quad.SetActive(true);
			this.quad.renderer.material = material;
			this.quad.renderer.material.SetFloat("_gain", 3f);
			int quadHeight = 10;
			Vector3 localScale = this.quad.transform.localScale;
			localScale.y = (float)quadHeight;
			this.quad.transform.localScale = localScale;
			float width = (float)MUI_Screen.width;
			float height = (float)MUI_Screen.height;
			// The width keeps the screen's aspect ratio at height 10; 1920x1080 gives about 17.8.
			float w = 10f * width / height;
			Vector3 localScale2 = this.quad.transform.localScale;
			localScale2.x = w;
			this.quad.transform.localScale = localScale2;
		}
		else
		{
			// The camera renders straight to the screen, and the scale resets to 1.
			this.cam.targetTexture = null;
			this.cam.clearFlags = CameraClearFlags.Depth;
			this.quad.SetActive(false);
			if ((bool)this.renderTexture)
			{
				this.renderTexture.Release();
				UnityEngine.Object.Destroy(this.renderTexture);
				this.renderTexture = null;
			}
			this.resolution = 1f;
		}
		MUI_Input.camera2ResolutionMul = this.resolution;
		return true;
	}

	public virtual string GetResolutionText()
	{
		int width = MUI_Screen.width;
		int height = MUI_Screen.height;
		if (!(this.resolution >= 1f))
		{
			float scale = this.resolution;
			width = (int)((float)width * scale);
			height = (int)((float)height * scale);
		}
		// For example "1536x1152 x0.75 ON"; OFF means the quad is hidden.
		return width + "x" + height + " x" + this.resolution.ToString("0.00") + ((!this.quad.activeSelf) ? " OFF" : " ON");
	}
}
