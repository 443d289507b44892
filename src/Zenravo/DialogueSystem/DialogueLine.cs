/*
 * Plain data record for one dialogue line: what is shown, plus the conditions, effects, choices
 * and optional jump target. It has no behavior of its own.
 */
using UnityEngine;
using System.Collections.Generic;
using DialogueSystem;

namespace Zenravo.DialogueSystem
{
    [System.Serializable]
    public class DialogueLine
    {
        public string speakerName;
        /// <summary>
        /// TextArea makes the Unity inspector show this as a multi-line box, 2 to 5 lines tall.
        /// </summary>
        [TextArea(2, 5)] public string text;
        public Sprite portrait;

        public List<DialogueCondition> conditions;
        public List<DialogueEffect> effects;

        public List<DialogueChoice> choices;

        [Header("Optional Jump To Sequence")]
        public DialogueSequence jumpToSequence;
        [Tooltip("-1 = continue normally. 0+ = jump to specific line.")]
        public int jumpToLineIndex = -1;
    }
}
