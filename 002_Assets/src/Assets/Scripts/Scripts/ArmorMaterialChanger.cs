/*
 * Holds a material reference set in the inspector and has no behavior.
 */
using UnityEngine;

public class ArmorMaterialChanger : MonoBehaviour {
	public Material targetMaterial;

}
