/*
 * Switches a lightsaber model between on and off by swapping the mesh and its material list. The
 * full mesh gets chrome and laser materials in submesh order, and the partial mesh gets chrome
 * only.
 */
using UnityEngine;

public class Lightsaber : MonoBehaviour
{
    public Mesh fullMesh;
    public Mesh partMesh;

    public Material chromeMaterial;
    public Material laserMaterial;

    [SerializeField]
    public MeshFilter mf;
    [SerializeField]
    public MeshRenderer mr;

    public void TurnOn()
    {
        mf.sharedMesh = fullMesh;
        mr.sharedMaterials = new Material[2] { chromeMaterial, laserMaterial };
    }

    public void TurnOff()
    {
        mf.sharedMesh = partMesh;
        mr.sharedMaterials = new Material[1] { chromeMaterial };
    }
}
