/*
 * Gives this object's camera its own render texture, shown by the Projector through a cloned
 * material, then removes this component.
 */
using UnityEngine;

[System.Serializable]
public class shadow : MonoBehaviour {

	public Material mat;
	public RenderTexture tex;

	public virtual void Start () {
		transform.LookAt(transform.parent.position + new Vector3(0,0.6f,0));

		// Copies, not shared assets, so each instance renders to and projects its own texture.
		RenderTexture newTexture = Instantiate(tex) as RenderTexture;
		camera.targetTexture = newTexture;
		Material newMat = Instantiate(mat) as Material;
		newMat.mainTexture = newTexture;

		Projector proj = GetComponent(typeof(Projector)) as Projector;
		proj.material = newMat;

		// Only this component is removed.
		Destroy(this);
	}
}
