/*
 * Scrolls this renderer's main texture horizontally at AddOffsetX per second, wrapping the offset
 * at repeat.
 */
using UnityEngine;

public class MaterialOffsetAnim : MonoBehaviour {
	Material material;
	public float AddOffsetX = 0.1f;
	public float repeat = 100;
	Vector2 v = new Vector2(0, 0);

	void Start () {
		material = GetComponent<Renderer>().material;
	}
	void Update () {
        v.x = (AddOffsetX * Time.deltaTime + v.x) % repeat;
        material.SetTextureOffset("_MainTex", v);
    }
}
