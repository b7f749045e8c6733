// Stand-in for the engine's Camera, CameraClearFlags and DepthTextureMode (UnityEngine), written for this project: only what src/ calls.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    // A perspective camera drawing to the whole screen (or to its target texture). Nothing is
    // rendered; the screen/world conversions are computed from its transform and field of view.
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public DepthTextureMode depthTextureMode;
        public RenderTexture targetTexture;

        // The first enabled camera, in an active object, tagged "MainCamera".
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        // Camera space looks down -z, as the engine's shaders expect; scale is ignored.
        public Matrix4x4 cameraToWorldMatrix
        {
            get { return Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1f, 1f, -1f)); }
        }

        public void Render() { }

        float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // A ray from the near plane through the given pixel (y counts from the bottom).
        public Ray ScreenPointToRay(Vector3 position)
        {
            float w = PixelWidth, h = PixelHeight;
            float ndcX = w > 0 ? 2f * position.x / w - 1f : 0f;
            float ndcY = h > 0 ? 2f * position.y / h - 1f : 0f;
            float aspect = h > 0 ? w / h : 1f;
            var local = new Vector3(ndcX * TanHalfFov * aspect, ndcY * TanHalfFov, 1f);
            Quaternion rotation = transform.rotation;
            return new Ray(transform.position + rotation * (local * nearClipPlane), rotation * local);
        }

        // Pixel x and y (from the bottom left) and z, the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float w = PixelWidth, h = PixelHeight;
            float aspect = h > 0 ? w / h : 1f;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float ndcX = local.x / (local.z * TanHalfFov * aspect);
            float ndcY = local.y / (local.z * TanHalfFov);
            return new Vector3((ndcX + 1f) * 0.5f * w, (ndcY + 1f) * 0.5f * h, local.z);
        }
    }
}
