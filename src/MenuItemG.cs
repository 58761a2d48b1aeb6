/*
 * Fills one weapon slot in a menu with an item's background, sprite and name. An inventory slot
 * reads its item id from the saved entry for its index when it is enabled. A selection item is
 * filled by a direct call to Set and also shows a rarity label and damage. Item data comes from a
 * WeaponItems asset loaded once and shared by every slot, and Select passes the item to
 * WeaponDetails.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuItemG : MonoBehaviour {
	public int index;
	public bool Exist = true;
	public bool SelectItem;
	int itemId;
	public Image ItemImage;
	public Color notExistColor;
    static WeaponItems weaponItems;
    public Image itembg, itemsprite;
    public Text ButtonText, ButtonText2, ButtonText3;

	public void Set(int id) {
		itemId = id;
		// -1 marks an empty slot and is the default when no entry is saved; returning here leaves
		// ButtonText2 and ButtonText3 as they were.
		if (id == -1) {
            itembg.sprite = weaponItems.ItemBgs[0];
            itemsprite.gameObject.SetActive(false);
            ButtonText.text = "Empty";
            return;
		} else {
			if (!Exist) {
				ItemImage.color = notExistColor;
			}
		}
        Item it = weaponItems.Items[id];
        itembg.sprite = weaponItems.GetItemBG(id);
        itemsprite.gameObject.SetActive(true);
        itemsprite.sprite = weaponItems.GetItemSprite(id);
        ButtonText.text = it.replacedName;
        if (SelectItem)
        {
            string rareName = it.rarity;
            // Maps the stored rarity to its display label; any other value is shown as stored.
            switch(it.rarity) {
                case "Common":
                    rareName = "Low";
                    break;
                case "Uncommon":
                    rareName = "Medium";
                    break;
                case "Rare":
                    rareName = "High";
                    break;
                case "Epic":
                    rareName = "Ultra";
                    break;
                case "Legendary":
                    rareName = "Gold";
                    break;
            }
            ButtonText2.text = rareName;
            ButtonText3.text = "Damage: " + it.damage;
        }
	}

    void OnEnable() {
        // The field is static, so the first slot to be enabled loads the asset for all slots. Set
        // needs it, so it must not run before any slot has been enabled.
        if (!weaponItems) {
            weaponItems = Resources.Load("WeaponItems") as WeaponItems;
        }
        if (!SelectItem)
        {
        int id = PlayerPrefs.GetInt("inventory" + index, -1);
        Set(id);
        }
    }

	public void Select() {
		WeaponDetails.Show(itemId, Exist);
	}
}
