using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Shows the player's money and XP. Totals are saved at once; the panel shows the new total after
/// the delay.
/// </summary>
public class MoneyPanelScript : MonoBehaviour {

    static MoneyPanelScript instance;
    public Text MoneyText, XpText;

    void OnEnable() {
        instance = this;
        ShowTotals();
    }

    void ShowTotals() {
        MoneyText.text = SaveSystem.GetInt("momo").ToString();
        XpText.text = SaveSystem.GetInt("xp").ToString();
    }

    public static void AddMoney(int amount, float delay) {
        SaveSystem.SetInt("momo", SaveSystem.GetInt("momo") + amount);
        ShowAfter(delay);
    }

    public static void AddXp(int amount, float delay) {
        SaveSystem.SetInt("xp", SaveSystem.GetInt("xp") + amount);
        ShowAfter(delay);
    }

    /// <summary>
    /// Without a panel, the totals show when one is enabled.
    /// </summary>
    static void ShowAfter(float delay) {
        if (instance) {
            instance.StartCoroutine(instance.Wait(delay));
        }
    }

    IEnumerator Wait(float delay) {
        yield return new WaitForSeconds(delay);
        ShowTotals();
    }
}
