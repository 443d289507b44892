// Stand-in for FMOD for Unity's RuntimeManager and RuntimeUtils: no sound is made. It keeps a
// registry of the event instances it created, prints every start and stop with Debug.Log, and
// records every start in Started for hosts and tests.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>One start of an event: its path, where it played and its parameters at that moment.</summary>
    public sealed record StartedEvent(string Path, Vector3 Position, IReadOnlyDictionary<string, float> Parameters);

    /// <summary>
    /// Every EventInstance call lands in one of the internal methods here, each of which returns
    /// ERR_INVALID_HANDLE for a handle that is unknown, released or cleared by Reset.
    /// </summary>
    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(Vector3 position) => new ATTRIBUTES_3D
        {
            position = new VECTOR { x = position.x, y = position.y, z = position.z },
        };
    }

    public static class RuntimeManager
    {
        private sealed class Instance
        {
            public string Path;
            public Vector3 Position;
            public readonly List<KeyValuePair<string, float>> Parameters = new List<KeyValuePair<string, float>>();
            public bool Playing;
            public bool Released;
            public Transform AttachedTo;
        }

        private static readonly Dictionary<int, Instance> _instances = new Dictionary<int, Instance>();
        private static readonly List<StartedEvent> _started = new List<StartedEvent>();
        private static readonly ReadOnlyCollection<StartedEvent> _startedView = _started.AsReadOnly();
        private static int _nextHandle = 1;

        /// <summary>Every start so far (PlayOneShot included), oldest first.</summary>
        public static IReadOnlyList<StartedEvent> Started => _startedView;

        /// <summary>Forgets all instances (their handles become invalid) and the Started list.</summary>
        public static void Reset()
        {
            _instances.Clear();
            _started.Clear();
        }

        /// <summary>A new, stopped instance of the event; an invalid handle (with a warning) if the
        /// reference names no event.</summary>
        public static EventInstance CreateInstance(EventReference eventReference)
        {
            // An empty reference gives an invalid handle and a warning here, whereas FMOD for
            // Unity's RuntimeManager throws EventNotFoundException for an event it cannot find.
            if (eventReference.IsNull)
            {
                UnityEngine.Debug.LogWarning("FMOD event not found: the event reference is empty");
                return default;
            }
            int handle = _nextHandle++;
            _instances[handle] = new Instance { Path = eventReference.Path };
            return new EventInstance(handle);
        }

        /// <summary>Starts the event at position and releases it at once.</summary>
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            EventInstance instance = CreateInstance(eventReference);
            if (!instance.isValid()) return;
            instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
            instance.start();
            instance.release();
        }

        /// <summary>The instance takes the transform's position each time it starts.</summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody2D rigidBody2D)
        {
            // rigidBody2D is ignored, and Start copies the transform's position only once; in FMOD
            // for Unity an attached instance follows the transform on every update.
            Instance state = Live(instance.handle);
            if (state != null) state.AttachedTo = transform;
        }

        internal static bool IsLive(int handle) => Live(handle) != null;

        private static Instance Live(int handle) =>
            _instances.TryGetValue(handle, out Instance state) && !state.Released ? state : null;

        internal static RESULT Start(int handle)
        {
            Instance state = Live(handle);
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            if (state.AttachedTo != null) state.Position = state.AttachedTo.position;
            state.Playing = true;

            var parameters = new Dictionary<string, float>();
            foreach (var pair in state.Parameters) parameters[pair.Key] = pair.Value;
            _started.Add(new StartedEvent(state.Path, state.Position, parameters));

            var line = new StringBuilder();
            line.Append("FMOD start ").Append(state.Path).Append(" at ").Append(Format(state.Position));
            if (state.Parameters.Count > 0)
            {
                line.Append(" [");
                for (int i = 0; i < state.Parameters.Count; i++)
                {
                    if (i > 0) line.Append(", ");
                    line.Append(state.Parameters[i].Key).Append('=').Append(Format(state.Parameters[i].Value));
                }
                line.Append(']');
            }
            UnityEngine.Debug.Log(line.ToString());
            return RESULT.OK;
        }

        internal static RESULT Stop(int handle, STOP_MODE mode)
        {
            Instance state = Live(handle);
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            if (!state.Playing) return RESULT.OK;
            state.Playing = false;
            // The mode is only printed: the stub plays nothing, so ALLOWFADEOUT and IMMEDIATE act
            // the same.
            UnityEngine.Debug.Log($"FMOD stop {state.Path} ({mode})");
            return RESULT.OK;
        }

        internal static RESULT Release(int handle)
        {
            Instance state = Live(handle);
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            state.Released = true;
            return RESULT.OK;
        }

        internal static RESULT Set3DAttributes(int handle, ATTRIBUTES_3D attributes)
        {
            Instance state = Live(handle);
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            state.Position = new Vector3(attributes.position.x, attributes.position.y, attributes.position.z);
            return RESULT.OK;
        }

        internal static RESULT SetParameter(int handle, string name, float value)
        {
            Instance state = Live(handle);
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            int index = state.Parameters.FindIndex(p => p.Key == name);
            var pair = new KeyValuePair<string, float>(name, value);
            if (index >= 0) state.Parameters[index] = pair;
            else state.Parameters.Add(pair);
            return RESULT.OK;
        }

        private static string Format(Vector3 v) =>
            string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", v.x, v.y, v.z);

        /// <summary>Whole numbers without decimals (NoteIndex=2), others with two (Velocity=3.20).</summary>
        private static string Format(float value) =>
            value == System.MathF.Round(value)
                ? value.ToString("0", CultureInfo.InvariantCulture)
                : value.ToString("F2", CultureInfo.InvariantCulture);
    }
}
