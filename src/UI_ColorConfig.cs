/*
 * Edits the current race's flag: three colours and a pattern texture. OnEnable loads them from
 * TeamColorManager and sets each slider to the closest pixel on the middle row of a colour strip.
 * Update reads the slider values through MUI_data, turns any changed one into a strip colour and
 * repaints the preview flag. Awake clones one pattern button per texture. Accept stores the
 * choice, saves the player and refreshes team colours.
 */
using System;
using UnityEngine;

[Serializable]
public class UI_ColorConfig : MonoBehaviour
{
    public Texture2D colorTexture;
    public GameObject textureButton;
	
	public Renderer flag;
	/// <summary>
	/// Holds one renderer per cloned texture button, indexed by texture number.
	/// </summary>
	Renderer[] flags;
	
	Color color1;
	Color color2;
	Color color3;
	
	int textureNum;
	
	/// <summary>
	/// These are the slider values last applied; Update compares the live values against them to
	/// detect changes.
	/// </summary>
	float slider1;
	float slider2;
	float slider3;
	
	virtual public void Awake()
    {
        CreateButtons();
	}
	
	virtual public void OnEnable()
	{
        Debug.Log("Race: " + Player.currentRace);
        FlagSetup c = TeamColorManager.GetColors(Player.currentRace);
		
		color1 = c.color1;
		color2 = c.color2;
		color3 = c.color3;
		textureNum = c.textureNum;
		
		UpdateFlag();
		
        // If a loaded slider position differs from the stored slider field, the next Update
        // applies it. The colour then snaps to the strip pixel nearest the saved colour.
        MUI_data.SetFloat(eSlider.slider1, FindColorOnTexture(color1));
        MUI_data.SetFloat(eSlider.slider2, FindColorOnTexture(color2));
        MUI_data.SetFloat(eSlider.slider3, FindColorOnTexture(color3));
    }

    virtual public void UpdateFlag()
    {
        flag.material.SetColor("_Color1", color1);
        flag.material.SetColor("_Color2", color2);
        flag.material.SetColor("_Color3", color3);
        flag.material.SetTexture("_MainTex", TeamColorManager.GetTexture(textureNum));
	}

    virtual public void ChooseTexture(int i)
    {
        textureNum = i;
        UpdateFlag();
    }

	virtual public void Update()
	{
        if (MUI_data.GetFloat(eSlider.slider1) != slider1) UpdateColor(0, MUI_data.GetFloat(eSlider.slider1));
        if (MUI_data.GetFloat(eSlider.slider2) != slider2) UpdateColor(1, MUI_data.GetFloat(eSlider.slider2));
        if (MUI_data.GetFloat(eSlider.slider3) != slider3) UpdateColor(2, MUI_data.GetFloat(eSlider.slider3));
	}

    virtual public void UpdateColor(int type, float val)
    {
        if (type == 0)
        {
            color1 = GetColorFromTexture(val);
            slider1 = val;
        }
        if (type == 1)
        {
            color2 = GetColorFromTexture(val);
            slider2 = val;
        }
        if (type == 2)
        {
            color3 = GetColorFromTexture(val);
            slider3 = val;
        }
        UpdateFlag();
    }

    virtual public Color GetColorFromTexture(float val)
    {
        // val is 0 to 1 across the middle row; 0.5 on a 256-wide texture reads pixel 128. A val of
        // 1 reads the last pixel of the row.
        return colorTexture.GetPixel(Mathf.Min((Int32)(val * colorTexture.width), colorTexture.width - 1), colorTexture.height / 2);
	}

    virtual public float FindColorOnTexture(Color c)
    {
        int bestSoFar = 0;
        float bestScore = 10000000.0f;
        for(int x=0; x<colorTexture.width; x++)
        {
            Color pixel = colorTexture.GetPixel(x, colorTexture.height / 2);
            // This is the squared distance over the R, G, B and A channels.
            float sqrMag = ((Vector4)(pixel - c)).sqrMagnitude;
            if (sqrMag < bestScore)
            {
                bestSoFar = x;
                bestScore = sqrMag;
            }
        }

        // Returns x divided by width. For example, pixel 128 of 256 gives 0.5, which
        // GetColorFromTexture maps back to pixel 128. The strict comparison keeps the leftmost of
        // equal matches.
        return (bestSoFar * 1.0f) / colorTexture.width;
    }

    virtual public void CreateButtons()
    {
        float scale = textureButton.transform.localScale.x;
        flags = new Renderer[TeamColorManager.GetMaxTextureNum()];
        int i;
        for (i = 0; i < TeamColorManager.GetMaxTextureNum(); i++)
        {
            // Clones are laid out in rows of 8, spaced by the button's x scale. For example, index
            // 10 goes to column 2, row 1, at an offset of (2*scale, 1*scale).
            GameObject go = (GameObject)Instantiate(textureButton, textureButton.transform.position +
                new Vector3(i % 8 * scale, i / 8 * scale, 0), textureButton.transform.rotation);
            go.transform.parent = transform;
            flags[i] = go.renderer;
            flags[i].material.SetTexture("_MainTex", TeamColorManager.GetTexture(i));
            // set texture number, so we know what is texture when someone click on button
            go.SendMessage("MUI_SetParam", i);
        }
        // The template is hidden only after cloning, so the clones are made while it is still
        // active.
        textureButton.SetActive(false);
    }

    virtual public void Accept()
    {
        Debug.Log("Race: " + Player.currentRace);
        TeamColorManager.ChangeColor(Player.currentRace, color1, color2, color3, textureNum);
        Player.SaveToDisk();
        TeamColors.UpdateColors();
    }
	
	virtual public void Main(){}
}
