using System.Collections.Generic;
using UnityEngine;

namespace Zenravo.DialogueSystem
{
    public static class DialogueEffectsExecutor
    {
        /// <summary>
        /// Runs the effects in list order; a null list or entry is skipped.
        /// </summary>
        public static void ApplyEffects(List<DialogueEffect> effects, GameObject target)
        {
            if (effects == null) return;

            foreach (DialogueEffect effect in effects)
            {
                if (effect) effect.Execute(target);
            }
        }
    }
}
