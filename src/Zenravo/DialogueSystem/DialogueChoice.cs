using UnityEngine;
using System.Collections.Generic;
using DialogueSystem;

namespace Zenravo.DialogueSystem
{
    /// <summary>
    /// Serializable so Unity stores and edits choices inline in the Inspector.
    /// </summary>
    [System.Serializable]
    public class DialogueChoice
    {
        public string text;
        public string choiceID;

        public List<DialogueCondition> conditions;
        public List<DialogueEffect> effects;

        [Header("Optional Jump To Sequence")]
        public DialogueSequence jumpToSequence;
        [Tooltip("-1 = continue normally. 0+ = jump to specific line.")]
        public int jumpToLineIndex = -1;
    }
}
