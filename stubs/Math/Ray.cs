// Stand-in for the engine's Ray (UnityEngine), written for this project: what Camera and Physics need.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 o;
        private Vector3 d;

        // The direction is stored normalized.
        public Ray(Vector3 origin, Vector3 direction)
        {
            o = origin;
            d = direction.normalized;
        }

        public Vector3 origin { get => o; set => o = value; }
        public Vector3 direction { get => d; set => d = value.normalized; }


        public override string ToString() => "Origin: " + o + ", Dir: " + d;
    }
}
