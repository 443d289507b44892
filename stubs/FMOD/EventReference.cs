// Stand-in for FMOD for Unity's EventReference: names an FMOD event by its path (event:/...).
using System;
using System.Security.Cryptography;
using System.Text;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;
        public Guid Guid;

        /// <summary>True when no event is named (empty path).</summary>
        public bool IsNull => string.IsNullOrEmpty(Path);

        /// <summary>A reference to the event at path, with a Guid derived from the path.</summary>
        public static EventReference Find(string path) => new EventReference
        {
            Path = path,
            Guid = string.IsNullOrEmpty(path) ? Guid.Empty : new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path))),
        };

        public override string ToString() => Path ?? "";
    }
}
