// Stand-in for FMOD for Unity's EventReference: names an FMOD event by its path (event:/...).
using System;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;

        /// <summary>True when no event is named (empty path).</summary>
        public bool IsNull => string.IsNullOrEmpty(Path);

        /// <summary>A reference to the event at path.</summary>
        public static EventReference Find(string path) => new EventReference { Path = path };

        public override string ToString() => Path ?? "";
    }
}
