// Stand-in for the engine's Animator, RuntimeAnimatorController, AnimatorStateInfo, AnimatorControllerParameter and Animation (UnityEngine), written for this project: only what src/ calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name;
    }

    // One state of a controller: its name, tag, layer and clip length in seconds.
    public class AnimatorControllerState
    {
        public string name = "";
        public string tag = "";
        public int layer;
        public float length = 1f;
    }

    // What the engine reads from the controller asset; here whoever builds the asset fills it in.
    public class RuntimeAnimatorController : Object
    {
        public int layerCount = 1;
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        public List<AnimatorControllerState> states = new List<AnimatorControllerState>();
    }

    public struct AnimatorStateInfo
    {
        readonly string stateTag;
        readonly float stateLength;

        internal AnimatorStateInfo(string tag, float length)
        {
            stateTag = tag;
            stateLength = length;
        }

        public float length { get { return stateLength; } }
        public bool IsTag(string tag) { return (stateTag ?? "") == tag; }
    }

    // Keeps the parameters, layer weights and the state last played on each layer; nothing moves.
    // A played state lasts its length, after which the layer is back in its entry state (the
    // controller's transitions are not followed).
    public class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        [System.NonSerialized] Dictionary<string, object> values;
        [System.NonSerialized] Dictionary<int, float> layerWeights;
        [System.NonSerialized] Dictionary<int, KeyValuePair<AnimatorControllerState, float>> playing;

        Dictionary<string, object> Values { get { return values ?? (values = new Dictionary<string, object>()); } }
        Dictionary<int, float> LayerWeights { get { return layerWeights ?? (layerWeights = new Dictionary<int, float>()); } }
        Dictionary<int, KeyValuePair<AnimatorControllerState, float>> Playing
        {
            get { return playing ?? (playing = new Dictionary<int, KeyValuePair<AnimatorControllerState, float>>()); }
        }

        // A new controller starts from its defaults.
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                values = null;
                layerWeights = null;
                playing = null;
            }
        }

        public int layerCount { get { return controller == null ? 0 : controller.layerCount; } }
        public AnimatorControllerParameter[] parameters
        {
            get { return controller == null ? new AnimatorControllerParameter[0] : (AnimatorControllerParameter[])controller.parameters.Clone(); }
        }

        public void SetBool(string name, bool value) { Values[name] = value; }
        public bool GetBool(string name) { return Values.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetInteger(string name, int value) { Values[name] = value; }
        public int GetInteger(string name) { return Values.TryGetValue(name, out object v) && v is int i ? i : 0; }

        // The base layer always weighs 1; other layers start at 0.
        public void SetLayerWeight(int layerIndex, float weight) { LayerWeights[layerIndex] = weight; }

        // A layer of -1 means the first layer that has a state of that name.
        public void Play(string stateName, int layer)
        {
            AnimatorControllerState state = controller?.states.FirstOrDefault(s => s.name == stateName && (layer < 0 || s.layer == layer));
            if (state == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            Playing[state.layer] = new KeyValuePair<AnimatorControllerState, float>(state, Time.time);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (Playing.TryGetValue(layerIndex, out var current))
            {
                if (Time.time - current.Value < current.Key.length) return new AnimatorStateInfo(current.Key.tag, current.Key.length);
                Playing.Remove(layerIndex);
            }
            return new AnimatorStateInfo("", 0f);
        }
    }

    // The legacy animation player: it records that it was played.
    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            return true;
        }
    }
}
