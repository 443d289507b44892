// Stand-in for the engine's rendering and animation components: plain holders of what is set
// on them (sprite, colour, line points, particle counts, animator state and parameters).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank placeholder image.</summary>
    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;

        /// <summary>One unit square at the transform, scaled with it.</summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < _positions.Length; i++) _positions[i] = positions[i];
        }
    }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public class ParticleSystem : Component
    {
        public ParticleSystemSimulationSpace simulationSpace;
        public bool emissionEnabled = true;

        public bool isPlaying { get; private set; }

        /// <summary>Particles emitted so far.</summary>
        public int emitted { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>
        /// Play only raises isPlaying and Emit only adds to the count in this stub, so no particle
        /// is simulated or spawned, unlike Unity, where both produce particles.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Emit(int count) => emitted += count;

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get => _system.simulationSpace;
                set => _system.simulationSpace = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;
            internal EmissionModule(ParticleSystem system) { _system = system; }

            public bool enabled
            {
                get => _system.emissionEnabled;
                set => _system.emissionEnabled = value;
            }
        }
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> _names = new Dictionary<int, string>();
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();

        /// <summary>Name of the state last played.</summary>
        public string currentState { get; private set; }

        /// <summary>Stable across runs (FNV-1a), unlike string hash codes.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                _names[(int)h] = name;
                return (int)h;
            }
        }

        /// <summary>
        /// layer and normalizedTime are ignored here; the state becomes the name StringToHash last
        /// stored for that hash, or the hash as digits, while Unity starts the state on a layer at
        /// that time.
        /// </summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => currentState = _names.TryGetValue(stateNameHash, out var n) ? n : stateNameHash.ToString();
        public void SetFloat(int id, float value) => _parameters[id] = value;
        public void SetBool(int id, bool value) => _parameters[id] = value;
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Engine.AllComponents())
                {
                    if (c is Camera cam && cam.isActiveAndEnabled && cam.CompareTag("MainCamera")) return cam;
                }
                return null;
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// Every draw call has an empty body in this stub, so nothing is drawn, unlike Unity, which
        /// draws these shapes in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}
