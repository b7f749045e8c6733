// Stand-in for the engine's Canvas, CanvasGroup and CanvasRenderer (UnityEngine), written for this project: only what src/ calls.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    // A root canvas drawn over the screen covers it: its rect is the screen and its centre sits at the
    // screen's centre, so pixel positions (Input.mousePosition) minus its position are canvas units.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode mode = RenderMode.ScreenSpaceOverlay;

        public RenderMode renderMode
        {
            get { return mode; }
            set
            {
                mode = value;
                FitScreen();
            }
        }

        void OnEnable() { FitScreen(); }

        void FitScreen()
        {
            if (mode == RenderMode.WorldSpace || transform.parent != null || !(transform is RectTransform rt)) return;
            rt.anchorMin = new Vector2(0, 0);
            rt.anchorMax = new Vector2(1, 1);
            rt.sizeDelta = new Vector2(0, 0);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.localPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }

    // Graphics draw through it; the alpha set here multiplies what the graphic shows.
    public sealed class CanvasRenderer : Component
    {
        float alpha = 1;

        public void SetAlpha(float alpha) { this.alpha = alpha; }
    }

    public class Font : Object
    {
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
