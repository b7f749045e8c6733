// Stand-in for the engine's Graphics, SystemInfo, ScreenCapture, GUI and GUIStyle (UnityEngine), written for this project: only what src/ calls.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // Nothing is drawn.
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    // The graphics card is a device: whoever plays the engine may say what it supports.
    public static class SystemInfo
    {
        public static bool supportsInstancing { get; set; } = true;
    }

    public static class ScreenCapture
    {
        internal static readonly List<string> pending = new List<string>();

        // As in the engine, the shot is taken once a frame is drawn: asked for at a frame's end, it
        // is of the next frame.
        public static void CaptureScreenshot(string filename) { pending.Add(filename); }

        // Writes a real PNG of the screen, which is blank (opaque black) since nothing is drawn.
        internal static void TakePending()
        {
            foreach (string filename in pending)
            {
                var shot = new Texture2D(Screen.width, Screen.height);
                for (int y = 0; y < shot.height; y++)
                    for (int x = 0; x < shot.width; x++) shot.SetPixel(x, y, new Color(0f, 0f, 0f, 1f));
                File.WriteAllBytes(filename, shot.EncodeToPNG());
            }
            pending.Clear();
        }
    }

    public static class GUI
    {
        public static void Box(Rect position, string text, GUIStyle style) { }
    }

    public class GUIStyle { }
}
