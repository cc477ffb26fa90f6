// Stand-in for the Unity engine (UnityEngine.Camera, CameraClearFlags, DepthTextureMode, FlareLayer): plain, renders nothing;
// matrices and screen/viewport points are computed from the transform, field of view and the screen size.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    [Flags]
    public enum DepthTextureMode { None = 0, DepthNormals = 2 }

    public class FlareLayer : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        // The enabled camera tagged "MainCamera", or null.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public void Render() { }

        int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        float Aspect => PixelHeight > 0 ? (float)PixelWidth / PixelHeight : 1f;
        float HalfHeight(float depth) => orthographic ? orthographicSize : MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;

        /// <summary>
        /// Always the whole screen or target texture, starting at the corner; in Unity, pixelRect
        /// is that area scaled and offset by the camera's normalized viewport rect.
        /// </summary>
        public Rect pixelRect => new Rect(0f, 0f, PixelWidth, PixelHeight);

        // Camera space looks down -z, as in Unity.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane, h = HalfHeight(1f), w = h * Aspect;
                var m = new Matrix4x4 { m22 = -2f / (f - n) };
                if (orthographic)
                {
                    m.m00 = 1f / w; m.m11 = 1f / h; m.m23 = -(f + n) / (f - n); m.m33 = 1f;
                }
                else
                {
                    m.m00 = 1f / w; m.m11 = 1f / h; m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                }
                return m;
            }
        }

        // x, y from 0 to 1 across the view, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(p.z), w = h * Aspect;
            return new Vector3(p.x / w * 0.5f + 0.5f, p.y / h * 0.5f + 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }

        Ray ViewportRay(Vector3 position)
        {
            float n = nearClipPlane, h = HalfHeight(n), w = h * Aspect;
            Vector3 local = new Vector3((position.x * 2f - 1f) * w, (position.y * 2f - 1f) * h, n);
            Quaternion r = transform.rotation;
            Vector3 origin = transform.position + r * local;
            return new Ray(origin, orthographic ? r * Vector3.forward : r * local);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportRay(new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z));
        }
    }
}
