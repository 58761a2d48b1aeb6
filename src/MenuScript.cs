/*
 * Drives the main menu scene. Awake moves old keys from PlayerPrefs into SaveSystem, advances a
 * daily counter from the stored start date, and on first run gives the starting inventory and
 * money and a quality level chosen by system memory. It then applies any saved resolution. The
 * shop methods map each ShopType to a save key and to a way of showing the item, either on the
 * spawned character or as a prefab under ItemShowPos. ShowMenu activates the child panel named
 * after the menu, and Play picks an online lobby or an offline run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using System.Globalization;

public class MenuScript : MonoBehaviour {

    /// <summary>
    /// Static, so the value set by ChangeItem outlives this menu object.
    /// </summary>
    public static int ChangeItemIndex;
    public string firstMenu = "Main";
    public bool OnFirst = true;
    /// <summary>
    /// Item ids written to inventory slots 0 to 5 when slot 0 has no entry.
    /// </summary>
    public static int[] FirstStartWeapons = new int[6] { 4, 11, 2, 51, 40, 21 };
	public GameObject[] CharacterPrefabs;
	public GameObject CurrentCharacter;
	public Text MenuName;
	AudioSource audioSource;
	/// <summary>
	/// Captured once while still 0, before any SetResolution here, so the scaled presets are
	/// fractions of the display's own size.
	/// </summary>
	public static int ScreenW, ScreenH;
	public GameObject BuyButton, Donthaveenught;
    public static MenuScript instance;
    public int debugTime;
    public GameObject InstagramAlert, RewardAlert;
	[SerializeField]
	GameObject NotEnoughRamPanel, DisconnectedPanel;
    /// <summary>
    /// Awake shows DisconnectedPanel and clears this flag, so the panel appears once each time the
    /// flag is set.
    /// </summary>
    public static bool Disconnected = false;
    /// <summary>
    /// True only for the first menu Awake since launch; every later return to the menu saves
    /// SaveSystem to disk first.
    /// </summary>
    static bool firstStart = true;
    [Serializable]
    public enum ShopType
    {
        Character, Hat, ChainSaw, Parachute, Skins
    }

    public ShopType CurrentShopType;
    public int selectedID, selectedcost;

    [SerializeField]
    Transform ItemShowPos;
    [SerializeField]
    ClothItems clothItems;
    public void GoToHudLayoutTool() {
        SceneManager.LoadScene("hudlayoutTool");
    }
    void Update() {
        if (Input.GetKeyDown(KeyCode.T)) {
            // Random.Range with ints excludes the upper bound, so names run from Pic1 to Pic999
            // and a repeated name overwrites an older file.
            ScreenCapture.CaptureScreenshot("Pic" + UnityEngine.Random.Range(1, 1000) + ".png");
        }
    }

    void Awake ()
    {
        

        if (firstStart) {
            firstStart = false;
        }
        else {
            SaveSystem.SaveToDisk();

        }

        // A missing key reads as 0, so the alert shows until ShowMenu("GetMore") stores 1.
        if (PlayerPrefs.GetInt("getmoreopened") == 0) {
            InstagramAlert.SetActive(true);
        }

        DateTime today = DateTime.Today;
        string datetime = today.ToString("O");
        bool old = false;
        // A StartTime key in PlayerPrefs marks data from the older storage. Each listed key found
        // there is copied into SaveSystem, and StartTime is then deleted so the move happens only
        // once.
        if (PlayerPrefs.HasKey("StartTime"))
        {
            var intKeys = new string[] { "noads", "char0", "char1", "char2", "char3", "Hat0", "Hat1", "Hat2", "Hat3", "Hat4", "Hat5", "Hat6", "Hat7", "Hat8", "Hat9", "Hat10", "Hat11", "Hat12", "Hat13", "Hat14", "Hat15", "Hat16", "Hat17", "Hat18", "Hat19", "Hat20", "Hat21", "Hat22", "Hat23", "Hat24", "Hat25", "Hat26", "characters", "DailyUsed0", "DailyUsed1", "DailyUsed2", "DailyUsed3", "DailyUsed4", "DailyUsed5", "DailyUsed6", "Daily", "infinityrecord", "multirecord", "rocketrecord", "Insta", "uploadedScoreR", "uploadedNameR", "uploadedScoreI", "uploadedNameI", "uploadedScoreM", "uploadedNameM", "momo", "Share", "Character"};
            var stringKeys = new string []{ "StartTime" };

            for (var i = 0; i < intKeys.Length; i++)
            {
                if (PlayerPrefs.HasKey(intKeys[i])) {
                    SaveSystem.SetInt(intKeys[i], PlayerPrefs.GetInt(intKeys[i]));
                }
            }

            for (var i = 0; i < stringKeys.Length; i++)
            {
                if (PlayerPrefs.HasKey(stringKeys[i]))
                {
                    SaveSystem.SetString(stringKeys[i], PlayerPrefs.GetString(stringKeys[i]));
                }
            }

            PlayerPrefs.DeleteKey("StartTime");
            SaveSystem.SaveToDisk();
            old = true;
        }

        // old is also true whenever SaveSystem already held a start date, that is on any run after
        // the first.
        if (!SaveSystem.HasKey("StartTime"))
        {
            SaveSystem.SetString("StartTime", datetime);
        }
        else
        {
            old = true;
        }
        Debug.LogError("dfsd: " + SaveSystem.GetString("StartTime"));
        // The date was written with the round-trip "O" format, so ParseExact with the same format
        // reads it back.
        DateTime oldDate = DateTime.ParseExact(SaveSystem.GetString("StartTime"), "O", CultureInfo.InvariantCulture);
        DateTime newDate = DateTime.Now;
        // debugTime adds hours to now so the day count can be pushed ahead. Example: a start at
        // midnight and now 50 hours later give TotalHours 50 and numberOfDayz 2.
        TimeSpan ts = newDate.AddHours(debugTime) - oldDate;

        Debug.Log(" Last claim was " + ((long)ts.TotalHours) + " hours ago.");
        int numberOfDayz = (int)(ts.TotalHours / 24);
        Debug.LogError("keramia " + numberOfDayz);
        // Any gap of a day or more counts as one step: Daily rises by 1, not by numberOfDayz. The
        // start is reset to today's midnight, so the next step needs another full 24 hours from
        // then.
        if (numberOfDayz >= 1)
        {
            SaveSystem.SetInt("Daily", (SaveSystem.GetInt("Daily") + 1));
            SaveSystem.SetString("StartTime", DateTime.Today.ToString("O"));

            // The reward flag is raised only while the new count is below 12; later days still
            // raise the counter.
            if (SaveSystem.GetInt("Daily") < 12)
            {
                PlayerPrefs.SetInt("DailyRewardOpened", 1);
            }
        }
        instance = this;
		Screen.sleepTimeout = -1;
		audioSource = GetComponent<AudioSource>();
        ControlFreak2.CFCursor.lockState = CursorLockMode.None;
        ControlFreak2.CFCursor.visible = true;
        if (OnFirst) {
            ShowMenu(firstMenu);
        }
        // A missing slot 0 is taken to mean no inventory at all.
        if (!PlayerPrefs.HasKey("inventory" + 0)) {
            for (int i = 0; i < FirstStartWeapons.Length; i++)
            {
                PlayerPrefs.SetInt("inventory" + i, FirstStartWeapons[i]);
            }
            
        }
        // Spawns the saved character, 0 by default, and stores the id back.
        ChangeCharacter(SaveSystem.GetInt("Character", 0));

        // Any Photon session is closed on reaching the menu; Play chooses online or offline again.
        if (PhotonNetwork.connected) {
            print("photonDisconnect");
            PhotonNetwork.Disconnect();
        }
        if (ScreenW == 0) {
            var a = Screen.currentResolution;
            ScreenW = a.width;
            ScreenH = a.height;

        }

        // Runs once per install: a player with older data is moved one quality level above the
        // current one.
        if (!PlayerPrefs.HasKey("lbCheck"))
        {
            PlayerPrefs.SetInt("lbCheck", 1);
            if (old)
            {
                QualitySettings.SetQualityLevel((QualitySettings.GetQualityLevel() + 1), true);
            }
        }

        if (Disconnected) {
            Disconnected = false;
            Instantiate(DisconnectedPanel);
        }

        // On first run, the quality level is picked by system memory in MB. Example: 2100 is above
        // 2000 but not 2300, so level 3. The two lowest tiers also store a reduced resolution;
        // 1920x1080 at 70% gives 1344x756.
        if (!SaveSystem.HasKey("FirstStart")) {

            SaveSystem.SetInt("FirstStart",1);
            MoneyPanelScript.AddMoney(5201314, 0f);


            if (SystemInfo.systemMemorySize > 2700)
            {
                QualitySettings.SetQualityLevel(5, true);
            }
            else if (SystemInfo.systemMemorySize > 2300)
            {
                QualitySettings.SetQualityLevel(4, true);
            }
            else if (SystemInfo.systemMemorySize > 2000)
            {
                QualitySettings.SetQualityLevel(3, true);
            }
            else if (SystemInfo.systemMemorySize > 1350)
            {
                QualitySettings.SetQualityLevel(2, true);
            }
            else if (SystemInfo.systemMemorySize > 1000)
            {
                QualitySettings.SetQualityLevel(1, true);
                PlayerPrefs.SetInt("ResW", Mathf.RoundToInt(ScreenW * 0.7f));
                PlayerPrefs.SetInt("ResH", Mathf.RoundToInt(ScreenH * 0.7f));
            }
            else
            {
                // At 1000 MB or less, a warning panel is shown and the lowest level and a 60%
                // resolution are stored.
                Instantiate(NotEnoughRamPanel);

                QualitySettings.SetQualityLevel(0, true);
                PlayerPrefs.SetInt("ResW", Mathf.RoundToInt(ScreenW * 0.6f));
                PlayerPrefs.SetInt("ResH", Mathf.RoundToInt(ScreenH * 0.6f));
            }
        }

        if (PlayerPrefs.HasKey("ResW"))
        {
            
            // Applied on every menu load, keeping the current fullscreen state.
            Screen.SetResolution(PlayerPrefs.GetInt("ResW"), PlayerPrefs.GetInt("ResH"), Screen.fullScreen);
        }
        StartCoroutine(MoneyAddWait());

        // Defaults to 1, so the alert also shows when the key was never set;
        // ShowMenu("DailyReward") stores 0.
        if (PlayerPrefs.GetInt("DailyRewardOpened", 1) == 1)
        {
            RewardAlert.SetActive(true);
        }

    }

    /// <summary>
    /// After a second, shows an ad if the showAds flag is set, then pays out the money stored under
    /// wam; a second later it pays the experience stored under wax. Each flag or amount is zeroed
    /// once used so it is not granted twice.
    /// </summary>
    IEnumerator MoneyAddWait() {
        yield return new WaitForSeconds(1f);
        if (PlayerPrefs.GetInt("showAds", 0) == 1)
        {
            PlayerPrefs.SetInt("showAds", 0);
            UnityAds.ShowDefaultAd();
        }
        var willadd = SaveSystem.GetInt("wam");
        if (willadd > 0)
        {
            MoneyPanelScript.AddMoney(willadd, 0f);
            SaveSystem.SetInt("wam", 0);
        }
        yield return new WaitForSeconds(1f);
        willadd = SaveSystem.GetInt("wax");
        if (willadd > 0)
        {
            MoneyPanelScript.AddXp(willadd, 0f);
            SaveSystem.SetInt("wax", 0);
        }
    }

    /// <summary>
    /// -1 means the hat saved for the current character, under Hat plus the character index, such
    /// as Hat2 for character 2.
    /// </summary>
    public void ShowHat(int id) {
        if (id == -1) {
            id = SaveSystem.GetInt("Hat" + SaveSystem.GetInt("Character"));
        }
        if (CurrentCharacter) {
            CurrentCharacter.GetComponent<SkinManager>().ShowHat(id);
        }
    }

    public void ShowSkin(int id)
    {
        if (id == -1)
        {
            id = SaveSystem.GetInt("Skin" + SaveSystem.GetInt("Character"));
        }
        if (CurrentCharacter)
        {
            CurrentCharacter.GetComponent<SkinManager>().ShowSkin(id);
        }
    }
    /// <summary>
    /// Save key for the chosen item of the current shop. Hats and skins are kept per character,
    /// such as Skin3 for character 3, and an unmatched type gives an empty string.
    /// </summary>
    public string SelectedPrefName {
        get {
            switch(CurrentShopType) {
                case ShopType.Character:
                    return "Character";
                case ShopType.Hat:
                    return "Hat" + SaveSystem.GetInt("Character");
                case ShopType.ChainSaw:
                    return "ChainS";
                case ShopType.Parachute:
                    return "Para";
                case ShopType.Skins:
                    return "Skin" + SaveSystem.GetInt("Character");
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Name base for the current shop's ownership keys. Skins use a per-character base ending in an
    /// underscore, such as Skinav3_.
    /// </summary>
    public string AvailablePrefName {
        get
        {
            switch (CurrentShopType)
            {
                case ShopType.Character:
                    return "char";
                case ShopType.Hat:
                    return "Hatav";
                case ShopType.ChainSaw:
                    return "ChainSav";
                case ShopType.Parachute:
                    return "Parav";
                case ShopType.Skins:
                    return "Skinav" + SaveSystem.GetInt("Character") + "_";
            }
            return string.Empty;
        }
    }
    
    /// <summary>
    /// Saves id as the choice for the current shop and shows it. A character goes through
    /// ChangeCharacter, which saves and respawns it. ChainSaw and Parachute ids index clothItems
    /// models and appear under ItemShowPos slots 0 and 1.
    /// </summary>
    public void SetShopItem(int id) {
        switch (CurrentShopType)
        {
            case ShopType.Character:
                ChangeCharacter(id);
                break;
            case ShopType.Hat:
                SaveSystem.SetInt(SelectedPrefName, id);
                ShowHat(id);
                break;
            case ShopType.ChainSaw:
                SaveSystem.SetInt(SelectedPrefName, id);
                ShowShopItem(clothItems.ChainSawModels[id],0);
                break;
            case ShopType.Parachute:
                SaveSystem.SetInt(SelectedPrefName, id);
                ShowShopItem(clothItems.ParachuteModels[id],1);
                break;
            case ShopType.Skins:
                SaveSystem.SetInt(SelectedPrefName, id);
                ShowSkin(id);
                break;
        }
    }

    /// <summary>
    /// Previews id for the current shop without saving it.
    /// </summary>
    public void ShowShopItem(int id)
    {
        switch (CurrentShopType)
        {
            case ShopType.Character:
                ShowCharacter(id);
                break;
            case ShopType.Hat:
                ShowHat(id);
                break;
            case ShopType.ChainSaw:
                ShowShopItem(clothItems.ChainSawModels[id],0);
                break;
            case ShopType.Parachute:
                ShowShopItem(clothItems.ParachuteModels[id],1);
                break;
            case ShopType.Skins:
                ShowSkin(id);
                break;
        }
    }

    /// <summary>
    /// Empties every slot under ItemShowPos, hides the character and spawns pref under slot index;
    /// HideShopItem undoes the visibility changes. index must be a valid child of ItemShowPos.
    /// </summary>
    public void ShowShopItem(GameObject pref, int index) {

        foreach (Transform slot in ItemShowPos) {
            if (slot.childCount > 0) {
                foreach (Transform child in slot)
                {
                    Destroy(child.gameObject);
                }
            }

        }
        CurrentCharacter.SetActive(false);
        ItemShowPos.gameObject.SetActive(true);
        Instantiate(pref, ItemShowPos.GetChild(index));

    }

    public void HideShopItem() {
        CurrentCharacter.SetActive(true);
        ItemShowPos.gameObject.SetActive(false);
        
    }
	public void Click () {
		audioSource.Play();
	}

    /// <summary>
    /// Mode 5 (1 by default) goes online to the Lobby scene; any other mode runs Photon offline and
    /// loads Loading through PhotonNetwork.
    /// </summary>
    public void Play() {
        if (PlayerPrefs.GetInt("Mode",1) == 5) {
            PhotonNetwork.offlineMode = false;
            SceneManager.LoadScene("Lobby");
        }
        else
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.LoadLevel("Loading");
        }
    }

    public void ChangeItem(int Index) {
        ChangeItemIndex = Index;
    }

    /// <summary>
    /// -1 shows the saved character. The previous model is destroyed first so only one stands in
    /// the menu, and Index must be valid for CharacterPrefabs.
    /// </summary>
    public void ShowCharacter(int Index)
    {
        if (Index == -1)
        {
            Index = SaveSystem.GetInt("Character");
        }
        if (CurrentCharacter) {
            Destroy(CurrentCharacter);
        }
        CurrentCharacter = Instantiate(CharacterPrefabs[Index]);
    }

    public void ChangeCharacter(int Index) {
        SaveSystem.SetInt("Character", Index);
        ShowCharacter(Index);
    }

	/// <summary>
	/// Clears the alert for GetMore or DailyReward, then builds the title by putting a space before
	/// each capital. Example: "DailyReward" gives " Daily Reward", shown as "| Daily Reward |".
	/// </summary>
	public void ShowMenu(string menuName) {
        if (menuName == "GetMore") {
            PlayerPrefs.SetInt("getmoreopened", 1);
            InstagramAlert.SetActive(false);
        } 
        if (menuName == "DailyReward") {
            PlayerPrefs.SetInt("DailyRewardOpened", 0);
            RewardAlert.SetActive(false);
        }
        string applyName = string.Empty;
        for (int i = 0; i < menuName.Length; i++) {
            if (char.IsLetter(menuName[i]) && char.IsUpper(menuName[i])) {
                applyName += " ";
            }
            applyName += menuName[i];
        }
        MenuName.text = "|" + applyName + " |";
		// Children named menuName are activated and all others hidden, so an unknown name hides
		// every panel.
		for (int i = 0; i < transform.childCount; i++) {
			if (transform.GetChild (i).name == menuName) {
				transform.GetChild (i).gameObject.SetActive (true);
			} else {
				transform.GetChild (i).gameObject.SetActive (false);
			}
		}
	}
}
