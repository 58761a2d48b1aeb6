// Stand-in for the Unity engine's art and terrain types (UnityEngine). There is no renderer: these
// hold what the game's scripts set and read back.
namespace UnityEngine {

public class Sprite : Object { }

public class Mesh : Object { }

public class Material : Object {
    public Color color = new(1, 1, 1);
    readonly Dictionary<string, Vector2> offsets = new();

    public Material() { }
    public Material(Material source) {
        name = source.name;
        color = source.color;
        offsets = new(source.offsets);
    }

    public Vector2 GetTextureOffset(string name) => offsets.GetValueOrDefault(name);
    public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
}

public class Renderer : Component {
    public Material sharedMaterial;
    Material instance;

    /// Reading it the first time makes a copy for this renderer, as the engine does.
    public Material material {
        get {
            if (instance == null) sharedMaterial = instance = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
            return instance;
        }
        set {
            sharedMaterial = value;
            instance = null;
        }
    }
}

public class MeshRenderer : Renderer { }

public class MeshFilter : Component {
    public Mesh sharedMesh;
}

public enum TextureFormat { RGBA32 }

/// Pixels kept in memory; coordinates outside the texture wrap around, as with the default wrap mode.
public class Texture2D : Object {
    internal readonly Color[] pixels;
    public int width { get; }
    public int height { get; }
    public TextureFormat format { get; }

    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
        this.width = width;
        this.height = height;
        format = textureFormat;
        pixels = new Color[width * height];
    }

    int At(int x, int y) => (y % height + height) % height * width + (x % width + width) % width;
    public Color GetPixel(int x, int y) => pixels[At(x, y)];
    public void SetPixel(int x, int y, Color color) => pixels[At(x, y)] = color;
    /// The engine uploads the pixels to the GPU here; there is none.
    public void Apply() { }
}

public static class Graphics {
    public static void CopyTexture(Texture2D src, Texture2D dst) => src.pixels.CopyTo(dst.pixels, 0);
}

public class LightmapData {
    public Texture2D lightmapColor;
}

public static class LightmapSettings {
    static LightmapData[] maps = [];
    /// Get and set copy the array, as the engine does.
    public static LightmapData[] lightmaps { get => Copy(maps); set => maps = Copy(value); }
    static LightmapData[] Copy(LightmapData[] from) => Array.ConvertAll(from, m => new LightmapData { lightmapColor = m.lightmapColor });
}

public class Terrain : Component {
    public TerrainData terrainData;
    public int lightmapIndex;
    public static Terrain activeTerrain => FindObjectsOfType<Terrain>().FirstOrDefault();
    public Vector3 GetPosition() => transform.position;
}

public class TerrainData : Object {
    public Vector3 size;
    public TreePrototype[] treePrototypes;
    TreeInstance[] trees = [];
    /// Get and set copy the array, as the engine does.
    public TreeInstance[] treeInstances { get => (TreeInstance[])trees.Clone(); set => trees = (TreeInstance[])value.Clone(); }
    public int treeInstanceCount => trees.Length;
}

/// The position is normalised 0..1 over the terrain's size.
public struct TreeInstance {
    public Vector3 position;
    public int prototypeIndex;
    public Color color;
}

public class TreePrototype {
    public GameObject prefab;
}
}
