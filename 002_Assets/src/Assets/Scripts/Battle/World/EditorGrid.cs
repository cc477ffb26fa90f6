/*
 * Draws a grey line grid on the y = 0 plane after the camera renders. It loads the main camera's
 * projection, view matrix and pixel rectangle so the lines line up with the scene.
 */
using UnityEngine;

public class EditorGrid : MonoBehaviour
{
    public Material material;

    /// <summary>
    /// Distance between grid lines in world units. With 150 lines the grid spans about 291 units,
    /// while each line runs out to gridSize * 4 = 600 units.
    /// </summary>
    const float worldSizeScale = 1.94f;
    void OnPostRender()
    {
        GL.PushMatrix();
        material.SetPass(0);
        GL.LoadProjectionMatrix(Camera.main.projectionMatrix);
        GL.modelview = Camera.main.worldToCameraMatrix;
        GL.Viewport(Camera.main.pixelRect);
        GL.Begin(GL.LINES);
        GL.Color(Color.grey);
        int gridSize = 150;
        for (int x = 0; x < gridSize; x++)
        {
            for (int z = 0; z < gridSize; z++)
            {
                GL.Vertex(new Vector3(x * worldSizeScale, 0, 0));
                GL.Vertex(new Vector3(x * worldSizeScale, 0, gridSize * 4f));
                GL.Vertex(new Vector3(0, 0, x * worldSizeScale));
                GL.Vertex(new Vector3(gridSize * 4f, 0, x * worldSizeScale));
            }
        }
        GL.End();
        GL.PopMatrix();
    }
}
