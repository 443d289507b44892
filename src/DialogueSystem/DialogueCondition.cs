/*
 * Serializable record pairing a condition type and comparison with a flag name and integer value.
 */
using System;

namespace DialogueSystem
{
    [Serializable]
    public class DialogueCondition
    {
        public ConditionType type;
        public ComparisonType comparison;
        public string flagName;
        public int value;
    }
}
