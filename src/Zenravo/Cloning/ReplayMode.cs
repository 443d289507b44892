using UnityEngine;

namespace Zenravo.Cloning
{
    /// <summary>
    /// Enum determining the mode of operation for replays.
    /// </summary>
    public enum ReplayMode
    {
        /// <summary>
        /// Saved as integer indices; append new modes after PhysicsOnly.
        /// </summary>
        StaticPrecision,
        PhysicsOnly
    }
}
