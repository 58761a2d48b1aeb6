using UnityEngine;

/// <summary>
/// Stands for the terrain tree at index id; ManageShadowOnTerrain.Repair moves that tree here.
/// </summary>
public class TreeScript : MonoBehaviour {
    public int id;
}
