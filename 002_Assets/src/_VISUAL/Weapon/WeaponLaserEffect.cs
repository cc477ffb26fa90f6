/*
 * Adds a MeshRenderer with the given material and no shadows, and draws a line-topology mesh from
 * the origin to 10 units up local y.
 */
using UnityEngine;

public class WeaponLaserEffect : MonoBehaviour {

	public Material mat;

	MeshFilter mf;
	static Mesh m;

	void Awake()
	{
		mf = gameObject.AddComponent<MeshFilter> ();
		MeshRenderer mr = gameObject.AddComponent<MeshRenderer> ();
		mr.sharedMaterial = mat;
		mr.receiveShadows = false;
		mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		// The mesh is static, so it is built by the first instance to wake and shared by every
		// instance after it.
		if (WeaponLaserEffect.m == null) {
			WeaponLaserEffect.m = new Mesh ();

			WeaponLaserEffect.m.vertices = new Vector3[] {
				Vector3.zero,
				Vector3.up * 10
			};
			WeaponLaserEffect.m.normals = new Vector3[] {
				Vector3.up,
				Vector3.up
			};

			WeaponLaserEffect.m.SetIndices (new int[]{ 0, 1 }, MeshTopology.Lines, 0);
		}
		mf.sharedMesh = m;
	}
}
