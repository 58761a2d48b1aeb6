using UnityEngine;

/// <summary>
/// The shop's chainsaw and parachute models.
/// </summary>
public class ClothItems : MonoBehaviour {
    public GameObject[] ChainSawModels, ParachuteModels;
}
