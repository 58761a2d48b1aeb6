/*
 * Stands in for the engine as a console program: Main hooks Build to sceneLoaded, loads Menu, then
 * hands each line of standard input to Run as words. Run handles load, wait, key and show itself.
 * Any other line names an active object, then a method or public field on one of its components,
 * and Convert turns the arguments from text into values. Build makes each scene's objects through
 * Add, which parks new roots inactive in roots so that their fields are set before Build activates
 * them.
 */
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// Does the engine's part: builds the scenes Menu and Terrain, runs frames, and turns each input
/// line into what a click, a key or the inspector does.
public static class Host {

    /// <summary>
    /// Roots that Build activates when it ends. Add queues a root only when on is true, so Prefabs
    /// and the other roots made with on false stay inactive.
    /// </summary>
    static readonly List<GameObject> roots = new();

    public static void Main() {
        // Parsing and printing use the invariant culture, so "0.5" reads as one half and a point
        // is printed whatever the machine's locale. The ChangeType call in Convert relies on this
        // too.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The stub's LoadScene raises sceneLoaded before it returns, so Build must be hooked
        // before the first load.
        SceneManager.sceneLoaded += Build;
        SceneManager.LoadScene("Menu");
        for (string line; (line = Console.ReadLine()) != null;) {
            try {
                Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            } catch (Exception e) {
                // A bad line does not end the loop: a missing word, a parse error or a script's
                // exception is printed and reading goes on. GetBaseException unwraps the
                // TargetInvocationException that MethodInfo.Invoke wraps around a script's own
                // exception.
                Console.WriteLine("cannot do '" + line + "': " + e.GetBaseException().Message);
            }
        }
    }

    static void Run(string[] words) {
        if (words.Length == 0) return;
        switch (words[0]) {
            case "load":
                SceneManager.LoadScene(words[1]);
                return;
            case "wait":
                // Runs frames of 0.02 s until the time is used up, the last one shorter: "wait
                // 0.05" runs 0.02, 0.02 and about 0.01. The 1e-4 bound keeps float rounding from
                // adding a tiny extra frame, and "wait 0" runs no frame.
                for (float left = float.Parse(words[1]); left > 1e-4f; left -= 0.02f) EngineLoop.Frame(Math.Min(left, 0.02f));
                return;
            case "key":
                // Input.GetKeyDown sees the press only in the one frame run right after it.
                EngineLoop.Press(Enum.Parse<KeyCode>(words[1]));
                EngineLoop.Frame(0.02f);
                return;
            case "show":
                Show();
                return;
        }
        // Any other line is object, member, arguments: "WeaponDetails Equip" calls Equip with no
        // arguments, and "Terrain lightmapIndex 1" sets that field. GameObject.Find skips inactive
        // objects, so the object must be active.
        var target = (GameObject)Convert(words[0], typeof(GameObject));
        var args = words.Skip(2).ToArray();
        // Components are tried in order, Transform first. On each one a method is tried before a
        // field, and the first match wins.
        foreach (var part in target.GetComponents<Component>()) {
            // An overload is chosen by the number of arguments; a Vector3[] takes the rest.
            var method = part.GetType().GetMethods().FirstOrDefault(m => m.Name == words[1]
                && (m.GetParameters().Length == args.Length || m.GetParameters().Select(p => p.ParameterType).SequenceEqual([typeof(Vector3[])])));
            if (method != null) {
                // A Vector3[] parameter takes every argument as an "x,y,z" point, so "1,0,0 2,0,0"
                // gives two points. Other parameters take the argument at their own position.
                method.Invoke(part, method.GetParameters().Select((p, i) => p.ParameterType == typeof(Vector3[])
                    ? args.Select(a => (Vector3)Convert(a, typeof(Vector3))).ToArray() : Convert(args[i], p.ParameterType)).ToArray());
                return;
            }
            // GetField finds public fields only, and a field is set only from exactly one
            // argument.
            var field = part.GetType().GetField(words[1]);
            if (field != null && args.Length == 1) {
                field.SetValue(part, Convert(args[0], field.FieldType));
                return;
            }
        }
        throw new Exception(words[0] + " has no " + words[1] + " taking " + args.Length + " arguments");
    }

    /// <summary>
    /// Enums parse by member name, GameObjects by the name of an active object, and Vector3 from
    /// three comma-separated numbers. Anything else goes through Convert.ChangeType.
    /// </summary>
    static object Convert(string word, Type type) {
        if (type.IsEnum) return Enum.Parse(type, word);
        if (type == typeof(GameObject)) return GameObject.Find(word) ?? throw new Exception("no active object " + word);
        if (type != typeof(Vector3)) return System.Convert.ChangeType(word, type);
        // "1,2,3" gives 1,2,3. Fewer than three numbers throws, which Main reports, and numbers
        // past the third are ignored.
        var f = word.Split(',').Select(float.Parse).ToArray();
        return new Vector3(f[0], f[1], f[2]);
    }

    static void Show() {
        Console.WriteLine($"scene {SceneManager.GetActiveScene().name}, quality {QualitySettings.GetQualityLevel()}, screen {Screen.width}x{Screen.height}");
        // FindObjectsOfType skips inactive objects, so only active roots are printed.
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) Print(t, "");
        foreach (var map in LightmapSettings.lightmaps) {
            var texture = map.lightmapColor;
            Console.WriteLine("lightmap, '#' is shadow, row 0 first:");
            for (int y = 0; y < texture.height; y++)
                Console.WriteLine(string.Concat(Enumerable.Range(0, texture.width).Select(x => texture.GetPixel(x, y).r < 0.5f ? '#' : '.')));
        }
    }

    static void Print(Transform t, string indent) {
        // Prints one line per object: its name, then a note for each Text, Image, Renderer or
        // Terrain component. A Terrain adds one line per tree, indented two spaces deeper.
        Console.WriteLine(indent + t.name + string.Concat(t.gameObject.GetComponents<Component>().Select(part => part switch {
            Text text => $" \"{text.text}\"",
            Image image => $" [{image.sprite?.name} {Rgba(image.color)}]",
            Renderer r => $" <{r.sharedMaterial.name} {Rgba(r.sharedMaterial.color)} offset {r.sharedMaterial.GetTextureOffset("_MainTex").x:0.###}>",
            Terrain terrain => string.Concat(terrain.terrainData.treeInstances.Select((tree, i) =>
                $"\n{indent}  tree {i}: prototype {tree.prototypeIndex} at {tree.position.x:0.###},{tree.position.y:0.###},{tree.position.z:0.###}")),
            _ => ""
        })));
        foreach (Transform child in t) {
            // Inactive children and everything below them are left out.
            if (child.gameObject.activeSelf) Print(child, indent + "  ");
        }
    }

    /// <summary>
    /// Up to two decimals each, so the slot grey prints "0.3,0.3,0.3,1".
    /// </summary>
    static string Rgba(Color c) => $"{c.r:0.##},{c.g:0.##},{c.b:0.##},{c.a:0.##}";

    /// Builds the scene as the engine's loader would: objects inactive while their fields are set, then activated.
    public static void Build(Scene scene) {
        if (scene.name == "Menu") BuildMenu();
        if (scene.name == "Terrain") BuildTerrain();
        // Activating a root wakes its components and those of its active children, so their Awake
        // and OnEnable see the fields set above.
        foreach (var root in roots) root.SetActive(true);
        // Without this, the next load would reactivate roots that LoadScene has just destroyed.
        roots.Clear();
    }

    /// <summary>
    /// A child's activeSelf follows on at once, but the child stays inactive in the hierarchy until
    /// its root is activated.
    /// </summary>
    static GameObject Add(string name, GameObject parent = null, bool on = true) {
        var g = new GameObject(name);
        if (parent == null) {
            g.SetActive(false);
            if (on) roots.Add(g);
        } else {
            g.transform.SetParent(parent.transform);
            g.SetActive(on);
        }
        return g;
    }

    static T Add<T>(string name, GameObject parent = null, bool on = true) where T : Component, new() =>
        Add(name, parent, on).AddComponent<T>();

    /// Sets a serialized field, private ones too.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    static void BuildMenu() {
        var prefabs = Add("Prefabs", on: false);
        var skins = new[] { new Material { name = "Skin0" }, new Material { name = "Skin1" }, new Material { name = "Skin2" } };
        var characters = new GameObject[2];
        for (int c = 0; c < characters.Length; c++) {
            var character = Add<SkinManager>("Character" + c, prefabs);
            character.Hats = Enumerable.Range(0, 3).Select(h => Add("Hat" + h, character.gameObject, h == 0)).ToArray();
            character.Body = Add<MeshRenderer>("Body", character.gameObject);
            character.Body.sharedMaterial = skins[0];
            character.Skins = skins;
            characters[c] = character.gameObject;
        }
        var cloth = Add<ClothItems>("ClothItems", prefabs);
        cloth.ChainSawModels = new[] { Add("ChainSaw0", prefabs), Add("ChainSaw1", prefabs) };
        cloth.ParachuteModels = new[] { Add("Parachute0", prefabs), Add("Parachute1", prefabs) };

        var menu = Add<MenuScript>("Menu");
        menu.gameObject.AddComponent<AudioSource>();
        // The order matters: the loops below reach Inventory as child 2 and Select as child 3.
        foreach (var page in new[] { "Main", "Shop", "Inventory", "Select", "DailyReward", "GetMore" }) Add(page, menu.gameObject);
        for (int i = 0; i < 6; i++) Slot("Slot" + i, i, menu.transform.GetChild(2).gameObject, false);
        for (int i = 0; i < 3; i++) Slot("Pick" + i, i, menu.transform.GetChild(3).gameObject, true);
        menu.CharacterPrefabs = characters;
        menu.MenuName = Add<Text>("MenuName");
        // Roots made with on false, such as this one, RewardAlert and ItemShowPos, stay inactive
        // after Build.
        menu.InstagramAlert = Add("InstagramAlert", on: false);
        menu.RewardAlert = Add("RewardAlert", on: false);
        var showPos = Add("ItemShowPos", on: false);
        Add("ChainSawPos", showPos);
        Add("ParachutePos", showPos);
        // Set reaches non-public fields too. A wrong field name gives null from GetField, and
        // SetValue then throws.
        Set(menu, "ItemShowPos", showPos.transform);
        Set(menu, "clothItems", cloth);
        Set(menu, "NotEnoughRamPanel", Add("NotEnoughRamPanel", prefabs));
        Set(menu, "DisconnectedPanel", Add("DisconnectedPanel", prefabs));

        var money = Add<MoneyPanelScript>("MoneyPanel");
        money.MoneyText = Add<Text>("Money", money.gameObject);
        money.XpText = Add<Text>("Xp", money.gameObject);
        var details = Add<WeaponDetails>("WeaponDetails");
        details.Panel = Add("Panel", details.gameObject, false);
        details.NameText = Add<Text>("Name", details.Panel);
        details.DamageText = Add<Text>("Damage", details.Panel);
        details.WeaponImage = Add<Image>("Sprite", details.Panel);
        details.EquipButton = Add("Equip", details.Panel);
    }

    /// <summary>
    /// Select slots also get Rarity and Damage labels. ItemImage and itemsprite are set to the same
    /// Image.
    /// </summary>
    static void Slot(string name, int index, GameObject page, bool select) {
        var slot = Add<MenuItemG>(name, page);
        slot.index = index;
        slot.SelectItem = select;
        slot.notExistColor = new Color(0.3f, 0.3f, 0.3f);
        slot.itembg = slot.gameObject.AddComponent<Image>();
        slot.ItemImage = slot.itemsprite = Add<Image>("Sprite", slot.gameObject);
        slot.ButtonText = Add<Text>("Name", slot.gameObject);
        if (select) {
            slot.ButtonText2 = Add<Text>("Rarity", slot.gameObject);
            slot.ButtonText3 = Add<Text>("Damage", slot.gameObject);
        }
    }

    /// A 100 x 100 terrain at -50,0,-50 with three trees, and a 10 x 10 lightmap shadowed around each tree.
    static void BuildTerrain() {
        var prefabs = Add("Prefabs", on: false);
        var data = new TerrainData {
            size = new Vector3(100, 30, 100),
            treePrototypes = new[] { new TreePrototype { prefab = Add("Pine", prefabs) }, new TreePrototype { prefab = Add("Oak", prefabs) } },
            treeInstances = new[] { Tree(0.2f, 0.2f, 0), Tree(0.5f, 0.6f, 1), Tree(0.8f, 0.3f, 0) }
        };
        var lightmap = new Texture2D(10, 10, TextureFormat.RGBA32, false);
        var trees = data.treeInstances;
        for (int x = 0; x < 10; x++)
            for (int y = 0; y < 10; y++) {
                // A tree's normalised x and z times 10 give its lightmap cell, and every cell
                // within one step in both directions is shadowed, a 3 x 3 block. The tree at
                // 0.2,0.2 shadows cells 1..3 in both x and y.
                bool shadow = trees.Any(t => Math.Abs(t.position.x * 10 - x) <= 1 && Math.Abs(t.position.z * 10 - y) <= 1);
                lightmap.SetPixel(x, y, shadow ? new Color(0.2f, 0.2f, 0.2f) : new Color(0.9f, 0.9f, 0.9f));
            }
        LightmapSettings.lightmaps = new[] { new LightmapData { lightmapColor = lightmap } };

        var terrain = Add<Terrain>("Terrain");
        terrain.terrainData = data;
        terrain.transform.position = new Vector3(-50, 0, -50);
        // With id 1 this stands for the Oak at 0.5,0.6, which lies at world -50 + 0.5 × 100 = 0
        // and -50 + 0.6 × 100 = 10. The repaired tree at 10,0,20 therefore stands elsewhere.
        var repaired = Add<TreeScript>("RepairedTree");
        repaired.id = 1;
        repaired.transform.position = new Vector3(10, 0, 20);
        var shadows = terrain.gameObject.AddComponent<ManageShadowOnTerrain>();
        Set(shadows, "repairTrees", new[] { repaired });
        Set(shadows, "TreeMeshes", new[] { new Mesh { name = "PineMesh" }, new Mesh { name = "OakMesh" } });
        Set(shadows, "TreeMaterials", new[] { new Material { name = "PineLeaves" }, new Material { name = "OakLeaves" } });
        Add("Impostor");
        var water = Add<MeshRenderer>("Water");
        water.sharedMaterial = new Material { name = "Water" };
        water.gameObject.AddComponent<MaterialOffsetAnim>();
    }

    static TreeInstance Tree(float x, float z, int prototype) =>
        new() { position = new Vector3(x, 0, z), prototypeIndex = prototype, color = new Color(0.5f, 0.8f, 0.4f) };
}
