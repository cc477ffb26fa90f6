/*
 * Pressing U finds a NavMeshGenerator in the scene and calls GenerateNavMesh with its default unit
 * settings and unit id index.
 */
using UnityEngine;

public class NavmeshGenerationTest : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.U))
        {
            GameObject terrain = new GameObject();
            FindObjectOfType<NavMeshGenerator>().GenerateNavMesh(NavMeshGenerator.defaultUnitSettings, NavMeshGenerator.defaultUnitIdIndex, false);
        }
    }
}
