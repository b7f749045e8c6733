// Stand-in for the engine's Material and Shader (UnityEngine), written for this project: only what src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
    // Only the name: no shader code runs here.
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        Shader() { }

        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader shader))
                shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    // Stores the properties set on it by name.
    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();

        Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Shader shader { get; set; }

        public void SetFloat(string name, float value) { floats[name] = value; }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public void SetMatrix(string name, Matrix4x4 value) { matrices[name] = value; }
    }
}
