// Stand-in for the Unity engine (UnityEngine.Graphics, GL, Gizmos): plain, draw nothing; CopyTexture really copies Texture2D pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void SetRenderTarget(RenderTexture rt, int mipLevel, CubemapFace face) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices) { }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            // Copies only when both are Texture2D, and then the whole pixel array, whatever
            // element and mip are given; Unity copies the named element and mip of any texture
            // pair, RenderTextures included.
            if (src is Texture2D s && dst is Texture2D d)
            {
                if (s.width != d.width || s.height != d.height) throw new ArgumentException("Graphics.CopyTexture called with mismatching texture sizes");
                Array.Copy(s.RawRGBA, d.RawRGBA, s.RawRGBA.Length);
            }
        }
    }

    public static class GL
    {
        public const int LINES = 1;

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void Viewport(Rect pixelRect) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = UnityEngine.Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
