// Stand-in for the engine's ParticleSystem (UnityEngine), written for this project: only what src/ calls.
namespace UnityEngine
{
    // Records whether it plays and how far it was simulated; no particles are made or drawn.
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float time { get; private set; }

        public void Play() { isPlaying = true; }

        // Fast-forwards from the start and leaves the system paused, as the engine does.
        public void Simulate(float t)
        {
            time = t;
            isPlaying = false;
        }

        public void Emit(int count) { }
    }
}
