/*
 * Tests for an example game. Menu tests start example.dll as a child process in a fresh temp
 * folder, pipe commands into its input, and check the text it prints and the save.txt and
 * PlayerPrefs.txt it leaves behind. Terrain and rarity tests load scenes in this process and step
 * frames through EngineLoop.Frame. Run, Saved, Leave and Dispose share the static folder path, and
 * a run with sameFolder reuses the previous run's files. Parallel runs are disabled because the
 * folder path and the loaded scene are process-wide state.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Menu tests run the example in a new folder and type its commands; terrain tests and the rules
/// run in this process, on the example's scenes.
/// </summary>
public class GameTests : IDisposable {

    /// <summary>
    /// Runs before the first test instance is created, so Host.Build handles every scene loaded in
    /// this process, including the terrain scenes.
    /// </summary>
    static GameTests() => SceneManager.sceneLoaded += Host.Build;

    /// <summary>
    /// Round-trip "O" text of local midnight; assertions compare saved text exactly, so saves must
    /// be built from these strings.
    /// </summary>
    static readonly string today = DateTime.Today.ToString("O"), twoDaysAgo = DateTime.Today.AddDays(-2).ToString("O");
    /// <summary>
    /// The current run's folder: set by Run, read by Saved, cleared by Leave, null between tests.
    /// </summary>
    static string dir;

    /// Runs the example in a folder holding the given save and PlayerPrefs; returns its output cut at each show.
    static string[] Run(string commands, string save = null, string prefs = null, int memory = 4000, bool sameFolder = false) {
        // With sameFolder, files written by the previous Run stay in place for the next run to
        // read, so such a call must follow another Run in the same test.
        if (!sameFolder) {
            Leave();
            dir = Directory.CreateTempSubdirectory().FullName;
        }
        // Files are written only when given; with neither, the example starts in an empty folder.
        if (save != null) File.WriteAllText(Path.Combine(dir, "save.txt"), save);
        if (prefs != null) File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), prefs);
        var process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll")) {
            WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, Environment = { ["SYSTEM_MEMORY_SIZE"] = memory.ToString() }
        });
        // Tests separate commands with ';', so no single command can contain one.
        process.StandardInput.Write(commands.Replace(';', '\n'));
        // Closing input gives the example end-of-input; ReadToEnd then waits until the example
        // closes its output.
        process.StandardInput.Close();
        // Each show's text begins with "scene ", so index 0 holds output before the first show and
        // index n holds the nth show; a run with two shows yields three parts.
        return process.StandardOutput.ReadToEnd().Split("scene ");
    }

    /// Removes the last run's folder, so the tests leave no temp folders behind.
    static void Leave() {
        if (dir != null) Directory.Delete(dir, true);
        dir = null;
    }

    /// <summary>
    /// xUnit disposes each test's instance after the test, so that test's folder is deleted.
    /// </summary>
    public void Dispose() => Leave();

    /// <summary>
    /// Reads from the last run's folder, so it is valid only after Run.
    /// </summary>
    static string Saved(string file = "save.txt") => File.ReadAllText(Path.Combine(dir, file));

    static void Frames(float seconds) {
        // Starting at 0.001 keeps rounding in the sum from adding a frame: 0.02 seconds gives one
        // frame and 1 second gives 50 (the last at t=0.981).
        for (float t = 0.001f; t < seconds; t += 0.02f) EngineLoop.Frame(0.02f);
    }

    /// <summary>
    /// Pairs the values into XZ points at y=0: (-45,-45,-15,-15) gives two points, an odd last
    /// value is dropped, and no values give an empty array.
    /// </summary>
    static Vector3[] Polygon(params float[] xz) => Enumerable.Range(0, xz.Length / 2).Select(i => new Vector3(xz[2 * i], 0, xz[2 * i + 1])).ToArray();

    [Fact]
    public void FirstStart() {
        // No save or prefs are given, so the example starts fresh; save.txt is read after the
        // process ends.
        var shows = Run("show;Menu ShowMenu Inventory;show;load Menu");
        Assert.StartsWith($"StartTime={today}\nCharacter=0\nFirstStart=1\nmomo=5201314", Saved());
        Assert.Contains("quality 5, screen 1920x1080\nMenu\n  Main\nMenuName \"| Main |\"\nInstagramAlert\nRewardAlert\nMoneyPanel\n  Money \"5201314\"", shows[1]);
        Assert.Contains("Character0(Clone)", shows[1]);
        // Captures the Name line under each Slot to read the inventory order.
        Assert.Equal("Cleaver Spear Axe Laser Taser Pipe", string.Join(" ", Regex.Matches(shows[2], "Slot.*\n.*\n *Name \"(.*)\"").Select(m => m.Groups[1])));
    }

    [Fact]
    public void ReturnToMenuSavesAndNextRunReadsIt() {
        Run("Menu CurrentShopType Hat;Menu SetShopItem 2;load Menu");
        Assert.Contains("Hat0=2", Saved());
        // Second run in the same folder reads the save written by the first.
        var shows = Run("Menu ShowHat -1;show", sameFolder: true);
        Assert.Contains("Money \"5201314\"", shows[1]);
        Assert.Contains("  Hat2", shows[1]);
    }

    [Fact]
    public void DailyReward() {
        // Saved StartTime is two days old with Daily=3; afterwards the save holds today's date and
        // Daily=4.
        Assert.Contains("RewardAlert", Run("show;load Menu", $"StartTime={twoDaysAgo}\nFirstStart=1\n\nDaily=3", "DailyRewardOpened=0")[1]);
        Assert.Contains($"StartTime={today}\nFirstStart=1\nDaily=4", Saved());
    }

    [Fact]
    public void DailyRewardAlertOnlyForTheFirstElevenSteps() {
        // At Daily=11 the counter still moves to 12, but no alert is printed.
        Assert.DoesNotContain("RewardAlert", Run("show;load Menu", $"StartTime={twoDaysAgo}\nFirstStart=1\nDaily=11", "DailyRewardOpened=0")[1]);
        Assert.Contains("Daily=12", Saved());
    }

    [Fact]
    public void OldFormatProgressMovesOnceAndRaisesQualityOnce() {
        // Old values given only in PlayerPrefs end up in save.txt; 100 plus 5201314 gives the momo
        // of 5201414.
        Run("load Menu", prefs: $"StartTime={today}\nHat0=3\nmomo=100");
        Assert.DoesNotContain("StartTime", Saved("PlayerPrefs.txt"));
        Assert.Contains("Hat0=3\nmomo=5201414", Saved());
        Assert.Contains("quality 3", Run("show", $"StartTime={today}\nFirstStart=1")[1]);
        Assert.Contains("quality 2", Run("show", sameFolder: true)[1]);
    }

    [Fact]
    public void PendingMoneyXpAndAdGrantedThenZeroed() {
        // Pending wam=50 and wax=7 are added between the two shows: 10 plus 50 gives Money 60.
        var shows = Run("wait 0.5;show;wait 2;show;load Menu", "FirstStart=1\nmomo=10\nwam=50\nwax=7", "showAds=1");
        Assert.Matches("(?s)Money \"10\".*ad shown", shows[1]);
        Assert.Contains("Money \"60\"\n  Xp \"7\"", shows[2]);
        Assert.Contains("wam=0\nwax=0", Saved());
        Assert.Contains("showAds=0", Saved("PlayerPrefs.txt"));
    }

    [Fact]
    public void MenuPagesAndAlerts() {
        Assert.Contains("Menu\n  GetMore\nMenuName \"| Get More |\"\nMoneyPanel", Run("Menu ShowMenu DailyReward;Menu ShowMenu GetMore;show")[1]);
    }

    [Fact]
    public void Characters() {
        // ShowCharacter 0 previews another character and -1 returns to the chosen one, character
        // 1.
        var shows = Run("Menu ChangeCharacter 1;Menu ShowHat 2;Menu ShowSkin 1;show;Menu ShowCharacter 0;show;Menu ShowCharacter -1;show;load Menu");
        Assert.Contains("Character1(Clone)\n  Hat2\n  Body <Skin1 ", shows[1]);
        Assert.Contains("Character0(Clone)", shows[2]);
        Assert.Contains("Character1(Clone)", shows[3]);
        Assert.Contains("Character=1", Saved());
    }

    [Fact]
    public void ShopSavesAndShowsEachType() {
        var shows = Run("Menu CurrentShopType Skins;Menu SetShopItem 2;Menu CurrentShopType Parachute;Menu SetShopItem 1;"
            + "Menu CurrentShopType ChainSaw;Menu ShowShopItem 0;Menu SetShopItem 1;show;Menu HideShopItem;show;load Menu");
        Assert.Contains("ItemShowPos\n  ChainSawPos\n    ChainSaw1(Clone)\n  ParachutePos\nMoneyPanel", shows[1]);
        Assert.DoesNotContain("Character0", shows[1]);
        Assert.Contains("Character0(Clone)\n  Hat0\n  Body <Skin2", shows[2]);
        Assert.Contains("Skin0=2\nPara=1\nChainS=1", Saved());
    }

    [Fact]
    public void InventorySelectAndEquip() {
        // inventory1=-1 leaves slot 1 empty, which the first show checks.
        var shows = Run("Menu ShowMenu Inventory;show;Menu ChangeItem 2;Menu ShowMenu Select;Pick0 Set 7;Pick1 Exist false;Pick1 Set 20;"
            + "Pick1 Select;show;Pick0 Select;WeaponDetails Equip;Menu ShowMenu Inventory;show", prefs: "inventory0=4\ninventory1=-1");
        Assert.Contains("Slot1 [bg_empty 1,1,1,1]\n      Name \"Empty\"", shows[1]);
        Assert.Contains("Name \"Shovel\"\n      Rarity \"High\"\n      Damage \"Damage: 20\"", shows[2]);
        Assert.Contains("Sprite [club 0.3,0.3,0.3,1]", shows[2]);
        Assert.Contains("Panel\n    Name \"Club\"\n    Damage \"Damage: 16\"\n    Sprite [club 1,1,1,1]\nCharacter0", shows[2]);
        Assert.Contains("Slot2 [bg_rare 1,1,1,1]\n      Sprite [shovel 1,1,1,1]\n      Name \"Shovel\"", shows[3]);
    }

    [Fact]
    public void PlayOfflineOnlineAndHudLayoutTool() {
        var shows = Run("Menu Play;show;load Menu;Menu GoToHudLayoutTool;show");
        Assert.StartsWith("Loading", shows[1]);
        Assert.StartsWith("hudlayoutTool", shows[2]);
        // With Mode=5 in PlayerPrefs, Play leads to the lobby instead of loading.
        Assert.StartsWith("Lobby", Run("Menu Play;show", prefs: "Mode=5")[1]);
    }

    [Fact]
    public void ClickSoundAndScreenshotKey() {
        // No show is issued, so all output is in index 0; the screenshot lands in the run folder.
        Assert.Contains("Menu: AudioSource plays", Run("Menu Click;key T")[0]);
        Assert.Single(Directory.GetFiles(dir, "Pic*.png"));
    }

    [Fact]
    public void AfterOnlineMatchDisconnectsAndShowsPanelOnce() {
        // Joins every part so the counts below cover the whole output; one split piece after
        // Skip(1) means exactly one occurrence.
        var output = string.Join("", Run("Menu Play;load Menu;Menu Disconnected true;load Menu;show;load Menu;show"));
        Assert.Single(output.Split("photonDisconnect").Skip(1));
        Assert.Single(output.Split("DisconnectedPanel(Clone)").Skip(1));
    }

    [Fact]
    public void QualityTiersByMemory() {
        // Pairs of memory size and expected text; 2701 and 2700 straddle the top tier's boundary,
        // and only 1000 expects the low-memory panel.
        var tiers = new[] { (2701, "5, screen 1920x1080"), (2700, "4, screen 1920x1080"), (2300, "3, screen 1920x1080"),
            (2000, "2, screen 1920x1080"), (1350, "1, screen 1344x756"), (1000, "0, screen 1152x648\nMenu") };
        foreach (var (memory, expected) in tiers) {
            var shows = Run("show", memory: memory);
            Assert.StartsWith("Menu, quality " + expected, shows[1]);
            Assert.Equal(memory == 1000, shows[1].Contains("NotEnoughRamPanel(Clone)"));
        }
    }

    [Fact]
    public void RarityNamesAndBackgrounds() {
        var slot = new GameObject("Slot");
        // Kept inactive while fields are set, so the component's Awake and OnEnable run only at
        // the SetActive(true) call.
        slot.SetActive(false);
        var item = slot.AddComponent<MenuItemG>();
        item.SelectItem = true;
        item.itembg = slot.AddComponent<Image>();
        item.itemsprite = slot.AddComponent<Image>();
        item.ButtonText = item.ButtonText3 = slot.AddComponent<Text>();
        item.ButtonText2 = slot.AddComponent<Text>();
        slot.SetActive(true);
        var weapons = (WeaponItems)Resources.Load("WeaponItems");
        // Pairs of rarity and shown label; r steps 0,2,…,10, so the background index (r/2+1)%6
        // runs 1 to 5 and wraps to 0 for Mythic.
        var names = new[] { "Common", "Low", "Uncommon", "Medium", "Rare", "High", "Epic", "Ultra", "Legendary", "Gold", "Mythic", "Mythic" };
        // No item is Mythic by default, so item 0 is made one; the loaded asset is shared in this
        // process, hence the reset below.
        weapons.Items[0].rarity = "Mythic";
        for (int r = 0; r < names.Length; r += 2) {
            item.Set(Array.FindIndex(weapons.Items, i => i.rarity == names[r]));
            Assert.Equal((names[r + 1], weapons.ItemBgs[(r / 2 + 1) % 6]), (item.ButtonText2.text, item.itembg.sprite));
        }
        weapons.Items[0].rarity = "Common";
    }

    [Fact]
    public void TerrainRepairImpostorAndCopies() {
        SceneManager.LoadScene("Terrain");
        var terrain = Terrain.activeTerrain;
        Assert.Equal(new Vector3(0.6f, 0, 0.7f), terrain.terrainData.treeInstances[1].position);
        var impostor = GameObject.Find("Impostor");
        ManageShadowOnTerrain.CreateImpostor(impostor, 1);
        var material = impostor.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(("OakMesh", "OakLeaves (Instance)", 0.45f), (impostor.GetComponent<MeshFilter>().sharedMesh.name, material.name, material.color.r));
        var shadows = terrain.GetComponent<ManageShadowOnTerrain>();
        shadows.CopyTreeInstances();
        // Reads the private treeInstances field by reflection to compare it with the terrain's
        // copy.
        Assert.Equal(terrain.terrainData.treeInstances, typeof(ManageShadowOnTerrain).GetField("treeInstances", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(shadows));
        new GameObject("Moved").AddComponent<TreeScript>();
        shadows.FillTrees();
        shadows.Repair();
        Assert.Equal(new Vector3(0.5f, 0, 0.5f), terrain.terrainData.treeInstances[0].position);
    }

    [Fact]
    public void DeleteTreeBatchesIdsIntoOneWrite() {
        SceneManager.LoadScene("Terrain");
        var data = Terrain.activeTerrain.terrainData;
        // Positions stay unchanged after two deletes with a frame each; only after more frames and
        // a third delete are all three trees moved to y -200 at once.
        ManageShadowOnTerrain.DeleteTree(0);
        Frames(0.02f);
        ManageShadowOnTerrain.DeleteTree(2);
        Frames(0.02f);
        Assert.All(data.treeInstances, t => Assert.Equal(0f, t.position.y));
        Frames(0.02f);
        ManageShadowOnTerrain.DeleteTree(1);
        Frames(0.02f);
        Assert.Equal(new[] { -200f, 0, -200f }, data.treeInstances.Select(t => t.position.y));
    }

    [Fact]
    public void RemoveShadowPaintsOnlyInsideAConcavePolygon() {
        SceneManager.LoadScene("Terrain");
        // An empty polygon and a two-point one come first, then an L-shaped concave hexagon.
        ManageShadowOnTerrain.RemoveShadow(Polygon());
        ManageShadowOnTerrain.RemoveShadow(Polygon(-45, -45, -15, -15));
        ManageShadowOnTerrain.RemoveShadow(Polygon(-45, -45, -15, -45, -15, -15, -25, -15, -25, -35, -45, -35));
        Frames(1);
        var lightmap = LightmapSettings.lightmaps[0].lightmapColor;
        // Samples a 3×3 block of lightmap pixels, marking dark ones '#'.
        var rows = Enumerable.Range(1, 3).Select(y => string.Concat(Enumerable.Range(1, 3).Select(x => lightmap.GetPixel(x, y).r < 0.5f ? '#' : '.')));
        Assert.Equal(new[] { "...", "##.", "##." }, rows);
    }

    [Fact]
    public void MaterialOffsetScrollsAndWraps() {
        SceneManager.LoadScene("Terrain");
        var water = GameObject.Find("Water").GetComponent<MeshRenderer>();
        var anim = water.GetComponent<MaterialOffsetAnim>();
        anim.AddOffsetX = 0.5f;
        anim.repeat = 1;
        var shared = water.sharedMaterial;
        Frames(3);
        // Renderer.material returns the renderer's own copy; the shared material's offset staying
        // 0 shows the animation wrote only to that copy.
        Assert.Equal(0.5f, water.material.GetTextureOffset("_MainTex").x, 2);
        Assert.Equal(0f, shared.GetTextureOffset("_MainTex").x);
    }
}
