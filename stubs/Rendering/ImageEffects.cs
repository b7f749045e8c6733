// Stand-in for the engine's standard assets image effects (UnityStandardAssets.ImageEffects and .CinematicEffects), written for this project: only what src/ calls. They store their settings; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent(typeof(Camera))]
    public class Bloom : MonoBehaviour
    {
        public float bloomIntensity = 0.5f;
    }

    [RequireComponent(typeof(Camera))]
    public class ContrastEnhance : MonoBehaviour { }

    [RequireComponent(typeof(Camera))]
    public class CameraMotionBlur : MonoBehaviour { }

    [RequireComponent(typeof(Camera))]
    public class SunShafts : MonoBehaviour
    {
        public Transform sunTransform;
    }

    [RequireComponent(typeof(Camera))]
    public class ScreenOverlay : MonoBehaviour
    {
        public enum OverlayBlendMode { Additive, ScreenBlend, Multiply, Overlay, AlphaBlend }

        public OverlayBlendMode blendMode = OverlayBlendMode.Overlay;
        public float intensity = 1f;
        public Texture2D texture;
    }
}

namespace UnityStandardAssets.CinematicEffects
{
    [RequireComponent(typeof(Camera))]
    public class AmbientOcclusion : MonoBehaviour { }
}
