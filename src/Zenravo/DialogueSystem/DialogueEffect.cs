using UnityEngine;

namespace Zenravo.DialogueSystem
{
    /// <summary>
    /// Asset run when a line advances or a choice is picked; target is the object that started
    /// the dialogue and may be null.
    /// </summary>
    public abstract class DialogueEffect : ScriptableObject
    {
        public abstract void Execute(GameObject target);
    }
}
