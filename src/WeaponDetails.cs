using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The weapon details panel. This object stays active so Show works while Panel is closed.
/// </summary>
public class WeaponDetails : MonoBehaviour {

    static WeaponDetails instance;
    public GameObject Panel, EquipButton;
    public Text NameText, DamageText;
    public Image WeaponImage;
    int shownId;

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Equip is offered only for an item the player owns.
    /// </summary>
    public static void Show(int id, bool exist) {
        Item it = (Resources.Load("WeaponItems") as WeaponItems).Items[id];
        instance.shownId = id;
        instance.NameText.text = it.replacedName;
        instance.DamageText.text = "Damage: " + it.damage;
        instance.WeaponImage.sprite = it.sprite;
        instance.EquipButton.SetActive(exist);
        instance.Panel.SetActive(true);
    }

    /// <summary>
    /// Puts the shown weapon into the inventory slot that MenuScript.ChangeItem chose.
    /// </summary>
    public void Equip() {
        PlayerPrefs.SetInt("inventory" + MenuScript.ChangeItemIndex, shownId);
        Panel.SetActive(false);
    }
}
