using UnityEngine;

/// <summary>
/// On each character prefab: its hats and the skins of its body.
/// </summary>
public class SkinManager : MonoBehaviour {

    public GameObject[] Hats;
    public Renderer Body;
    public Material[] Skins;

    public void ShowHat(int id) {
        for (int i = 0; i < Hats.Length; i++) {
            Hats[i].SetActive(i == id);
        }
    }

    public void ShowSkin(int id) {
        Body.material = Skins[id];
    }
}
