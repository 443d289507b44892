/*
 * Declares the kinds of dialogue condition and the six comparison operators a condition can apply.
 */
using UnityEngine;

namespace DialogueSystem
{
    public enum ConditionType
    {
        SanityThreshold,
        FlagSet,
        LoopNumber,
        HasQuestWithState,
        HasItemInInventory
    }

    public enum ComparisonType
    {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual
    }
}
