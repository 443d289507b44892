/*
 * Dialogue effect that hands the target GameObject's CollectibleItem to the player, finding the
 * player's interaction component through ReferenceManager.
 */
using UnityEngine;
using Zenravo.Core;
using Zenravo.Items;
using Zenravo.Player;

namespace Zenravo.DialogueSystem.Effects
{
    [CreateAssetMenu(menuName = "Zenravo/Dialogue/Effects/Pickup Item")]
    public class PickupItemEffect : DialogueEffect
    {
        public override void Execute(GameObject itemGO)
        {
            // A null or destroyed target, such as a dialogue started without an NPC, returns
            // without a warning.
            if (!itemGO) return;

            CollectibleItem item = itemGO.GetComponent<CollectibleItem>();
            PlayerInteraction player = ReferenceManager.Instance.PlayerInteraction;

            // A missing component on either side only logs a warning.
            if (player && item)
            {
                player.PickupItem(item);
            }
            else
            {
                Debug.LogWarning("Pickup Effect Failed: Player reference or Item component missing.");
            }
        }
    }
}
