/*
 * Jeweler panel that trades gold for gems at a fixed 400 gold per gem and buys gems back for 200
 * less. Each action reprints both texts with a status line chosen by the caller.
 */
using UnityEngine;

[System.Serializable]
public class UI_Jeveler : MonoBehaviour
{
    public TextMesh text;
    public TextMesh textSell;

    public virtual void OnEnable()
    {
        // Both status lines start with the plain price info.
        Print("tJevelerPriceInfo", "tJevelerPriceInfo");
    }

    public virtual void Print(string tb, string ts)
    {
        text.text = Trl.GetFormat("tJevelerInfo", "" + Price());
        text.text += "\n" + Trl.Get(tb);
        text.gameObject.SendMessage("TextChanged");

        // The sell price is Price() - 200, which is 200 gold per gem.
        textSell.text = Trl.GetFormat("tJevelerSellInfo", (Price() - 200) + "");
        textSell.text += "\n" + Trl.Get(ts);
        textSell.gameObject.SendMessage("TextChanged");        
    }

    public virtual void Buy()
    {
        int price = Price();
        if (Player.GetGold() >= price)
        {
            Player.AddGold(-price);
            Player.AddGems(1);            
            Print("tGemPurchased", "tJevelerPriceInfo");
        }
        else Print("tNotEnoghGold", "tJevelerPriceInfo");
    }

    public virtual void Sell()
    {
        int price = Price();
        // Selling needs at least one gem; otherwise the sell text shows the not-enough-gems line.
        if (Player.GetGems() >= 1)
        {
            Player.AddGold(price - 200);
            Player.AddGems(-1);            
            Print("tJevelerPriceInfo", "tGemSold");
        }
        else Print("tJevelerPriceInfo", "tNotEnoghGems");
    }

    private int Price()
    {
        return 400;
    }

    public virtual void Main()
    {}
}
