using System.Collections.Generic;
using DialogueSystem;
using Zenravo.Core;
using Zenravo.Items;

namespace Zenravo.DialogueSystem
{
    public static class DialogueConditionsEvaluator
    {
        /// <summary>
        /// Named whole numbers read by every condition type except HasItemInInventory; a name
        /// never stored reads as 0.
        /// </summary>
        private static readonly Dictionary<string, int> _values = new Dictionary<string, int>();

        /// <summary>
        /// True for a null or empty list; otherwise every condition must hold.
        /// </summary>
        public static bool AreConditionsMet(List<DialogueCondition> conditions)
        {
            if (conditions == null) return true;

            foreach (DialogueCondition condition in conditions)
            {
                if (!IsMet(condition)) return false;
            }

            return true;
        }

        private static bool IsMet(DialogueCondition condition)
        {
            int current = GetValue(condition);

            switch (condition.comparison)
            {
                case ComparisonType.Equal: return current == condition.value;
                case ComparisonType.NotEqual: return current != condition.value;
                case ComparisonType.Greater: return current > condition.value;
                case ComparisonType.GreaterOrEqual: return current >= condition.value;
                case ComparisonType.Less: return current < condition.value;
                case ComparisonType.LessOrEqual: return current <= condition.value;
                default: return false;
            }
        }

        /// <summary>
        /// HasItemInInventory reads 1 when the player carries the item named flagName, else 0.
        /// </summary>
        private static int GetValue(DialogueCondition condition)
        {
            if (condition.type == ConditionType.HasItemInInventory)
            {
                CollectibleItem item = ReferenceManager.Instance.PlayerInteraction.CollectedItem;
                return item && item.itemName == condition.flagName ? 1 : 0;
            }

            return _values.TryGetValue(condition.flagName, out int value) ? value : 0;
        }
    }
}
