using UnityEngine;
using System;

/// <summary>
/// The weapon table, loaded from Resources/WeaponItems.
/// </summary>
public class WeaponItems : ScriptableObject {

    public Item[] Items;
    /// <summary>
    /// 0 is the empty slot's and any unlisted rarity's; 1..5 are Common to Legendary.
    /// </summary>
    public Sprite[] ItemBgs;

    public Sprite GetItemSprite(int id) {
        return Items[id].sprite;
    }

    public Sprite GetItemBG(int id) {
        return ItemBgs[Array.IndexOf(new string[] { "Common", "Uncommon", "Rare", "Epic", "Legendary" }, Items[id].rarity) + 1];
    }
}

[Serializable]
public class Item {
    public string replacedName;
    public string rarity;
    public int damage;
    public Sprite sprite;
}
