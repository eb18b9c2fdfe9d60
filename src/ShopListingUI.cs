/*
 * One shop row. It shows the item's name and price and marks the item unaffordable, and Buy passes
 * the item to GameManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopListingUI : MonoBehaviour
{
    public TextMeshProUGUI weaponName;
    public TextMeshProUGUI price;
    public Image noBuyIndicator;

    public ShopItemSO item;

    // Start is called before the first frame update
    void Start()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Init()
    {
        weaponName.text = item.itemName;
        price.text = "$" + item.value;

        // The indicator shows only when the price exceeds the local player's gold. For example, a
        // value of 80 with 50 gold turns it on.
        noBuyIndicator.enabled = (item.value > GameManager.instance.FetchLocalPlayerMatchInfo().gold);
    }

    public void Buy()
    {
        GameManager.instance.BuyItem(item);
    }

}
