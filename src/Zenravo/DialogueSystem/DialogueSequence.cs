/*
 * Asset holding the ordered list of lines that DialogueRunner plays by index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenravo.DialogueSystem
{
    [CreateAssetMenu(fileName = "NewDialogueSequence", menuName = "Zenravo/Dialogue/Dialogue Sequence")]
    public class DialogueSequence : ScriptableObject
    {
        public List<DialogueLine> lines;
    }
}
