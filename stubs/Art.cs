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
    public void Apply() { }

    public void ReadPixels(Rect source, int destX, int destY) {
        for (int y = 0; y < source.height; y++)
            for (int x = 0; x < source.width; x++)
                SetPixel(destX + x, destY + y, RenderTexture.active.GetPixel((int)source.x + x, (int)source.y + y));
    }
}

public class RenderTexture : Texture2D {
    public static RenderTexture active;
    RenderTexture(int width, int height) : base(width, height, TextureFormat.RGBA32, false) { }
    public static RenderTexture GetTemporary(int width, int height) => new(width, height);
    public static void ReleaseTemporary(RenderTexture temp) { }
}

public static class Graphics {
    public static void Blit(Texture2D source, RenderTexture dest) => source.pixels.CopyTo(dest.pixels, 0);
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
