/*
 * Lets other code edit a terrain's baked data while the game runs. It hides removed trees by
 * sinking their instances below ground, and it repaints the baked lightmap inside queued XZ
 * polygons so their shadows disappear. A single static instance, set in Awake, lets the static
 * DeleteTree, RemoveShadow and CreateImpostor reach the terrain. DeleteTree and RemoveShadow only
 * queue work, which a delayed coroutine then applies in one batch. Awake also runs Repair, which
 * moves tree instances to the world positions of matching TreeScript objects, and then disables
 * the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ManageShadowOnTerrain : MonoBehaviour {

    /// <summary>
    /// Set in Awake and used by every public static method to reach the terrain, so those methods
    /// need an Awake to have run first.
    /// </summary>
    static ManageShadowOnTerrain instance;
    /// <summary>
    /// Readable copy of the terrain's lightmap, built on the first RemoveShadows and kept so each
    /// batch paints on top of earlier edits; Awake nulls it so the next batch copies the lightmap
    /// afresh.
    /// </summary>
    static Texture2D texture;

    [SerializeField]
    TreeInstance[] treeInstances;
    /// <summary>
    /// Filled by FillTrees; Repair matches each entry's id against tree instance indices.
    /// </summary>
    [SerializeField]
    TreeScript[] repairTrees;
    Terrain terrain;
    [SerializeField]
    Color fillcolor;
    public bool Edit;

    /// <summary>
    /// Indexed by a tree instance's prototypeIndex, as is TreeMaterials, so both arrays must cover
    /// every prototype the terrain uses.
    /// </summary>
    [SerializeField]
    Mesh[] TreeMeshes;
    [SerializeField]
    Material[] TreeMaterials;

    /// <summary>
    /// Non-null while a batch is pending; a coroutine is started only when its handle is null, so
    /// calls made during the wait join the same batch.
    /// </summary>
    Coroutine hideCoroutine, shadowCoroutine;

    List<Vector3[]> PolyChecks = new List<Vector3[]>();

    /// <summary>
    /// Gives obj the mesh and material of tree instance id's prototype, tinted with that instance's
    /// colour at 90%; id must be a valid index into terrainData.treeInstances.
    /// </summary>
    public static void CreateImpostor(GameObject obj, int id) {
        MeshFilter mf = obj.AddComponent<MeshFilter>();
        MeshRenderer mr = obj.AddComponent<MeshRenderer>();
        TerrainData td = instance.terrain.terrainData;
        TreeInstance t = td.treeInstances[id];
        mf.sharedMesh = instance.TreeMeshes[t.prototypeIndex];
        // Renderer.material gives this renderer its own material instance, so the tint below
        // changes only this object.
        mr.material = instance.TreeMaterials[t.prototypeIndex];
        Color color = t.color;
        // Example: an instance colour of (1, 0.5, 0.2) becomes (0.9, 0.45, 0.18); alpha is left as
        // it is.
        color.r *= 0.9f;
        color.g *= 0.9f;
        color.b *= 0.9f;
        mr.material.color = color;
    }
    void Awake() {
        texture = null;
        instance = this;
        terrain = GetComponent<Terrain>();
        // terrain is set just above, so Repair writes to this object's terrain.
        Repair();
        enabled = false;
    }
    

    /// <summary>
    /// Even-odd ray cast on the XZ plane: each edge crossed to the right of (x, z) flips inside.
    /// The y values are ignored.
    /// </summary>
    static bool Pnpoly(ref Vector3[] poly, float x, float z)
    {
        int i, j, nvert = poly.Length;
        bool inside = false;
        for (i = 0, j = nvert - 1; i < nvert; j = i++)
        {
            // The first test keeps only edges that straddle z, which also keeps the division from
            // hitting a zero denominator. Example: square (0,0),(2,0),(2,2),(0,2) and point (1,1):
            // only the vertical edges at x=0 and x=2 straddle z=1, only x=2 lies right of 1, so
            // inside flips once to true.
            if (((poly[i].z > z) != (poly[j].z > z)) && (x < (poly[j].x - poly[i].x) * (z - poly[i].z) / (poly[j].z - poly[i].z) + poly[i].x))
                inside = !inside;
        }
        return inside;
    }

    public void CopyTreeInstances() {
        terrain = GetComponent<Terrain>();
        treeInstances = terrain.terrainData.treeInstances;
    }

    List<int> HideTree = new List<int>();
    /// <summary>
    /// Queues tree instance index id for HideTrees. Ids are not deduplicated, so a tree queued
    /// twice is lowered twice.
    /// </summary>
    public static void DeleteTree(int id) {
        
        
        if (instance.terrain != null) {
            instance.HideTree.Add(id);
            if (instance.hideCoroutine == null)
            {
                instance.hideCoroutine = instance.StartCoroutine(instance.HideTrees());
            }
            
        }
    }


    IEnumerator HideTrees() {
        // The short wait lets several deletions gather before the tree array is rewritten once.
        yield return new WaitForSeconds(0.05f);
        TerrainData data = instance.terrain.terrainData;
        // treeInstances hands back a copy, so the edited array must be assigned back before the
        // change shows.
        var trees = data.treeInstances;
        for (var i = 0; i < HideTree.Count; i++)
        {
            // Tree positions are normalised to the terrain size, so 200 down puts the tree far
            // outside the 0..1 range. The instance stays in the array, and the indices of every
            // other tree stay as they are.
            trees[HideTree[i]].position += Vector3.down * 200;
        }
        data.treeInstances = trees;
        instance.terrain.terrainData = data;

        HideTree.Clear();
        // Reset last, so the next DeleteTree starts a new batch.
        hideCoroutine = null;
    }

    IEnumerator RemoveShadows()
    {
        // Waiting lets polygons queued in quick succession share one pass and one Apply.
        yield return new WaitForSeconds(0.5f);
        LightmapData[] lightmaps = LightmapSettings.lightmaps;
        
        if (!texture) {
            Texture2D current = lightmaps[instance.terrain.lightmapIndex].lightmapColor;
            texture = new Texture2D(current.width, current.height, current.format, true);
            // A baked lightmap is not readable; its pixels come back through a render texture.
            RenderTexture rt = RenderTexture.GetTemporary(current.width, current.height);
            Graphics.Blit(current, rt);
            RenderTexture.active = rt;
            texture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(rt);
        }


        // Pixels per world unit. Example: a 1024-pixel lightmap on a 500-unit terrain gives 2.048,
        // so world x = tpos.x + 100 maps to pixel 205.
        float widthScale  = texture.width  / terrain.terrainData.size.x;
        float heightScale = texture.height / terrain.terrainData.size.z;
        Vector3 tpos = terrain.GetPosition();

        for (int op = 0; op < PolyChecks.Count; op++) {
            Vector3[] poly = PolyChecks[op];
            float minX = poly[0].x;
            float maxX = minX;
            float minZ = poly[0].z;
            float maxZ = minZ;

            // The fill colour is read under the polygon's first vertex. This happens before the
            // bounds loop changes minX and minZ, so the whole area takes the lightmap colour found
            // at that vertex.
            Color color = texture.GetPixel(Mathf.RoundToInt((minX - tpos.x) * widthScale), Mathf.RoundToInt((minZ - tpos.z) * heightScale));
            for (int i = 1; i < poly.Length; i++)
            {
                float w = poly[i].x;
                if (minX > w)
                    minX = w;
                if (maxX < w)
                    maxX = w;
                w = poly[i].z;
                if (minZ > w)
                    minZ = w;
                if (maxZ < w)
                    maxZ = w;
            }
            // From here maxX and maxZ hold pixel indices, while minX and minZ stay in world units
            // until each loop converts them. Both loops stop before the max pixel, so the last row
            // and column are not painted.
            maxX = Mathf.RoundToInt((maxX - tpos.x)* widthScale);
            maxZ = Mathf.RoundToInt((maxZ - tpos.z) * heightScale);
            for (int i = Mathf.RoundToInt((minZ - tpos.z) * heightScale); i < maxZ; i++)
            {
                for (int k = Mathf.RoundToInt((minX - tpos.x) * widthScale); k < maxX; k++)
                {
                    // Each pixel is mapped back to world XZ and tested against the polygon, so
                    // only pixels inside its outline are recoloured.
                    if (Pnpoly(ref poly, k/widthScale + tpos.x, i/heightScale+tpos.z))
                    {
                        texture.SetPixel(k, i, color);
                    }
                }
            }
        }

        // Emptied so the next RemoveShadow starts a new batch.
        PolyChecks.Clear();

        // Apply uploads the SetPixel edits. The lightmap array is then assigned back so the
        // renderer uses the edited texture.
        texture.Apply();
        lightmaps[terrain.lightmapIndex].lightmapColor = texture;
        LightmapSettings.lightmaps = lightmaps;
        
        shadowCoroutine = null;
    }
    /// <summary>
    /// Queues a world-space polygon whose lightmap area will be repainted. Fewer than three points
    /// enclose no area and are ignored. The array reference itself is stored until the batch runs.
    /// </summary>
    public static void RemoveShadow(Vector3[] poly)
    {
        if (!instance || poly.Length < 3)
        {
            return;
        }
        instance.PolyChecks.Add(poly);
        if (instance.shadowCoroutine == null)
        {
            instance.shadowCoroutine = instance.StartCoroutine(instance.RemoveShadows());
        }
    }

    public void FillTrees() {

        // Collects the active TreeScript objects in loaded scenes for Repair.
        repairTrees = GameObject.FindObjectsOfType<TreeScript>();
    }

    /// <summary>
    /// For each tree instance index, finds the first TreeScript with that id and writes its world
    /// position back in the terrain's normalised form; instances with no match keep their stored
    /// position. Example: terrain at (100,0,0), size (500,50,500), TreeScript at (350,10,250) gives
    /// (0.5, 0.2, 0.5).
    /// </summary>
    public void Repair() {
        if (!terrain) {
            terrain = GetComponent<Terrain>();
        }
        TerrainData data = terrain.terrainData;
        TreeInstance[] trees = data.treeInstances;
        Vector3 scale = terrain.terrainData.size;
        for (int i = 0; i < data.treeInstanceCount; i++) {
            for (int o = 0; o < repairTrees.Length; o++)
            {
                if (repairTrees[o].id == i) {
                    Vector3 position = repairTrees[o].transform.position;
                    position -= terrain.GetPosition();
                    position.x /= scale.x;
                    position.y /= scale.y;
                    position.z /= scale.z;
                    trees[i].position = position;
                    break;
                }
            }

        }

        // As in HideTrees, the copied array must be assigned back.
        data.treeInstances = trees;
        terrain.terrainData = data;
    }
}
