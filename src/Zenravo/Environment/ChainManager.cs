using System;
using UnityEngine;

namespace Zenravo.Environment
{
    /// <summary>
    /// Sits on the chain's root. Index 0 is the highest link and the index grows down the chain.
    /// </summary>
    public class ChainManager : MonoBehaviour
    {
        private ChainLink[] _links;

        private void Awake()
        {
            _links = GetComponentsInChildren<ChainLink>();
            Array.Sort(_links, (a, b) => b.transform.position.y.CompareTo(a.transform.position.y));

            for (int i = 0; i < _links.Length; i++)
            {
                _links[i].Init(this, i);
            }
        }

        /// <summary>
        /// Null past either end of the chain.
        /// </summary>
        public ChainLink GetLink(int index)
        {
            if (index < 0 || index >= _links.Length) return null;
            return _links[index];
        }
    }
}
