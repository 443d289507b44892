/*
 * Holds the name that dialogue conditions match against the carried item.
 */
using UnityEngine;

namespace Zenravo.Items
{
    public class CollectibleItem : MonoBehaviour
    {
        [Header("Item Data")]
        public string itemName;
    }
}
