// Stand-in for the engine's Light, its Halo and RenderSettings (UnityEngine), written for this project: only what src/ calls.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    // The glow drawn around a light; src/ reaches it only by name, through GetComponent("Halo").
    public sealed class Halo : Behaviour { }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
    }
}
