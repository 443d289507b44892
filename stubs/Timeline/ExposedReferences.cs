// Stand-in for the engine's exposed references (PropertyName, IExposedPropertyTable,
// ExposedReference<T>), which timeline assets use to point at scene objects through a resolver.
// They live in namespace UnityEngine, as in the real engine.
using System;

namespace UnityEngine
{
    /// <summary>A name used as a key; two PropertyNames made from the same string are equal.</summary>
    public readonly struct PropertyName : IEquatable<PropertyName>
    {
        private readonly string _name;

        public PropertyName(string name) { _name = name ?? ""; }

        public static implicit operator PropertyName(string name) => new PropertyName(name);

        public bool Equals(PropertyName other) => string.Equals(_name ?? "", other._name ?? "", StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is PropertyName other && Equals(other);
        public override int GetHashCode() => (_name ?? "").GetHashCode();
        public static bool operator ==(PropertyName a, PropertyName b) => a.Equals(b);
        public static bool operator !=(PropertyName a, PropertyName b) => !a.Equals(b);
        public override string ToString() => _name ?? "";
    }

    /// <summary>Maps exposed names to scene objects (a PlayableDirector is one).</summary>
    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(PropertyName id, out bool idValid);
    }

    /// <summary>A reference from an asset to a scene object, resolved through a table.</summary>
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        /// <summary>The object bound to exposedName in the resolver, else defaultValue (null when unset).</summary>
        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                Object bound = resolver.GetReferenceValue(exposedName, out bool idValid);
                if (idValid) return bound as T;
            }
            return defaultValue as T;
        }
    }
}
