/*
 * Drives the upgrades screen. On enable it initializes the player, shows the upgrade buttons,
 * hides the description and the in-game UI, and may show a one-time message about a free bonus
 * purchase. OpenDescription stores the chosen upgrade's UParam and id in fields that the
 * description text, the button state and UpgradeNow all read later, so it has to run before them.
 * Premium upgrades go through the purchase button, while others are paid for in gems.
 */
using UnityEngine;
using UnityScript.Lang;
using System;

[Serializable]
public class UI_Upgrades : MonoBehaviour {

    public GameObject ingameUI;

    public Renderer icon;
    public GameObject buttons;
    public GameObject descriptionWindow;
    public TextMesh descriptionTitle;
    public TextMesh descriptionLevel;
    public TextMesh descriptionCost;
    public TextMesh descriptionText;
	public TextMesh priceText;
    public GameObject unitWindow;
	public TextMesh unit1Text;
	public TextMesh unit2Text;
    public GameObject upgradeButton;
    public GameObject buyButton;
    public GameObject getGemButton;

    public GameObject restorePurchasesButton;
	
    UParam uPar;



    public virtual void OnAwake()
    {
    }

    public virtual void OnEnable()
    {
		Player.Init ();
        buttons.SetActive(true);
        descriptionWindow.SetActive(false);
        ingameUI.SetActive(false);
        UpdateText();

        ShowFreeBonusItemInfo();

        // The restore button is shown only while the purchase manager exists and allows a manual
        // restore.
        if (restorePurchasesButton)
            if (IAPManager.Instance() && IAPManager.Instance().CanShowManualRestoreButton())
                restorePurchasesButton.SetActive(true);
            else
                restorePurchasesButton.SetActive(false);
    }

    /// <summary>
    /// Because this is static, it is shared by every instance of this screen. It is set once the
    /// message is shown and is not reset here, so the message appears at most once.
    /// </summary>
    static public bool displayedIAPFreeBonusItemInfo = false;

    static public bool CanShowFreeBonusItemInfo()
    {
        return !displayedIAPFreeBonusItemInfo && IAPManager.Instance() && IAPManager.HaveFreeBonusItem() && !Platform.noIAPshop;
    }

    public virtual void ShowFreeBonusItemInfo()
    {
        if (buyButton!=null && CanShowFreeBonusItemInfo())
        {
            displayedIAPFreeBonusItemInfo = true;

            var sku = IAPManager.GetFreeBonusItemSku();
            var num = IAPManager.GetFreeBonusItemId();
            string msg = null;


            // A "*" sku uses the any-second-item messages. A num of 0 or more picks the
            // one-purchase wording, and a negative num picks the all-purchases wording.
            if (sku == "*")
            {
                //check second any item
                if (num >= 0)
                    msg = Trl.Get("tIAPGetBonusAnySecondItemMessageOnePurchase");
                else
                    msg = Trl.Get("tIAPGetBonusAnySecondItemMessageAllPurchase");
            }
            else
            {
                if (num >= 0)
                    msg = Trl.GetFormat("tIAPGetFreeBonusItemMessageOnePurchase", Trl.Get("tName_" + IAPManager.GetSkuForTrl(sku)));
                else
                    msg = Trl.GetFormat("tIAPGetFreeBonusItemMessageAllPurchase", Trl.Get("tName_" + IAPManager.GetSkuForTrl(sku)));
            }


            MessageBox.Show(msg);
        }
    }


    public virtual void OnClickRestorePurchases()
    {
        if (IAPManager.Instance())
        {
            IAPManager.Instance().OnManualRestore();
            // The button is hidden after the restore is started, so it cannot be pressed twice on
            // this screen.
            if (restorePurchasesButton)
                restorePurchasesButton.SetActive(false);
        }
    }

	public virtual void UpdateText()
	{
    }
		
    public virtual void OpenDescription(UParam upar, Material mat)
	{
		uPar=upar;
        if (icon) icon.material = mat;
		var maxLevel = uPar.maxVal;
		
        uid = (int)uPar.id;
		
		if (buyButton!=null) buyButton.SetActive(false);
		upgradeButton.SetActive(false);
        getGemButton.SetActive(false);

		descriptionWindow.SetActive(true);

        int level = uPar.GetVal();

        // Prefers a dedicated "_name" key and falls back to the plain upgrade key.
        if (Trl.Has("tUpgrade_" + uid + "_name"))
            descriptionTitle.text = Trl.GetNoBreaks("tUpgrade_" + uid + "_name");
        else
			descriptionTitle.text = Trl.GetNoBreaks("tUpgrade_" + uid);

        // The level line is blank for an upgrade at level 0.
        if (level > 0)
			descriptionLevel.text = Trl.Get("tLevel") + " " + level + "/" + maxLevel;
		else
			descriptionLevel.text = "";
		
        if (uPar.unit)
        {

			// The comparison starts at the maximum level for premium upgrades and at level 1 or
			// higher for others. The second text shows the next level and stays blank when
			// UnitLoader finds no unit for level + 1.
			if (uPar.premium)
				level = maxLevel;
			else
			if (level < 1) level = 1;
			
			
			unitWindow.SetActive(true);
			
			var u = UnitLoader.FindUnitByUpgrade((eUpgrade)uid, level);
			if (u)
                unit1Text.text = level+"\n"+u.GetTextForUpgrades();
			else 
			unit1Text.text = "";
			
			u = UnitLoader.FindUnitByUpgrade((eUpgrade)uid, level+1);
			if (u)
                unit2Text.text = (level + 1) + "\n" + u.GetTextForUpgrades();
			else unit2Text.text ="";
			
		}else
		unitWindow.SetActive(false);
		
		UpdateDescriptionText();
		UpdateDescriptionButtons();
		buttons.SetActive(false);
	}


    public virtual void UpdateDescriptionButtons()
	{
        if (!descriptionWindow.activeSelf)
			return;

        if (uPar.premium)
        {
            if (buyButton)
            {
                buyButton.GetComponent<IAP_click_Purchase>().sku = IAPSku.prefix+uPar.sku;
                buyButton.SetActive(Player.CanUpgrade((eUpgrade)uid)); //if can't buy anymore - don't show the button
            }
            upgradeButton.SetActive(false);
            getGemButton.SetActive(false);
        }
		else
		{
            if (buyButton!=null) buyButton.SetActive(false);
			// Upgrading needs both permission and enough gems. The gem button shows whenever gems
			// fall short, even if the upgrade itself is not allowed.
			upgradeButton.SetActive(Player.CanUpgrade((eUpgrade)uid) && Player.GetGems() >= uPar.UpgradePriceGem());
            getGemButton.SetActive( Player.GetGems() < uPar.UpgradePriceGem());
        }
    }

	
	public virtual void UpdateDescriptionText()
	{

		if (!descriptionWindow.activeSelf)	return;

		var level = uPar.GetVal();
        // Uses a per-level text key when one exists, otherwise the generic "_D" key.
        if (Trl.Has("tUpgrade_" + uid + "_" + level))
            descriptionText.text = Trl.Get("tUpgrade_" + uid + "_" + level);
        else
			descriptionText.text = Trl.Get("tUpgrade_" + uid + "_D");
		descriptionText.gameObject.SendMessage("BreakNow");

        // When the upgrade can't be raised, a non-premium one with a prerequisite names the needed
        // upgrade and level while the player's level of it is below previousVal. Otherwise the
        // cost line is blank.
        if ( uPar.CanUpgrade() && !uPar.premium)
        {
			descriptionCost.text = Trl.Get("tCost")+":"+Player.GemsText( uPar.UpgradePriceGem());
            if (priceText) priceText.text = "" + uPar.UpgradePriceGem(); 
        }
		else
        if ((int)uPar.previous > 0 && !uPar.premium)
		{
			Debug.Log(uPar.id+"  "+uPar.previous);
			var previousLevel = Player.GetUpgrade(uPar.previous);
			if (previousLevel<uPar.previousVal)
			{
				var previousId = (int)uPar.previous;
				descriptionCost.text=Trl.Get("tNeedUpgrade")+" "+Trl.GetNoBreaks("tUpgrade_"+previousId)+" "+Trl.Get("tLevel")+" "+uPar.previousVal;
			}
			else
			descriptionCost.text = "";
		}
		else
        	descriptionCost.text = "";
	}

    /// <summary>
    /// Refreshes the text and buttons for the upgrade that is open now.
    /// </summary>
    public virtual void UpdateAfterPurchase(string sku)
    {
        UpdateDescriptionText();
        UpdateDescriptionButtons();
    }

    /// <summary>
    /// Set by OpenDescription and read by the description, button and upgrade methods.
    /// </summary>
    int uid;
	public virtual void UpgradeNow()
	{
		// The gem price is subtracted as a negative add before the upgrade is recorded.
		Player.AddGems(-Upgrades.GetParam(uid).UpgradePriceGem());
	    Player.AddUpgrade((eUpgrade)uid);
		
		UpdateText();
	}
	
	public virtual void ClearAllUpgrades()
	{
		Player.ClearAllUpgrades();
        // Switching the buttons off and on again re-runs their children's disable and enable
        // handlers, so they can show the cleared upgrades.
        buttons.SetActive(false);
        buttons.SetActive(true);
    }
	
}
