using UnityEngine;

namespace Zenravo.Environment
{
    /// <summary>
    /// One link of a swingable chain; its ChainManager sets the index and itself in Awake.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class ChainLink : MonoBehaviour
    {
        private Rigidbody2D _rb;

        /// <summary>
        /// Fetched on first use, so it is set even before this link's own Awake has run.
        /// </summary>
        public Rigidbody2D Rb => _rb ? _rb : (_rb = GetComponent<Rigidbody2D>());
        public int LinkIndex { get; private set; }
        public ChainManager Manager { get; private set; }

        public void Init(ChainManager manager, int index)
        {
            Manager = manager;
            LinkIndex = index;
        }
    }
}
