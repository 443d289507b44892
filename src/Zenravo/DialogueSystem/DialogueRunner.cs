/*
 * Drives a dialogue by stepping through a DialogueSequence's lines, skipping those whose
 * conditions fail, and handing each shown line to the UI controller with two callbacks. Control
 * loops from StartSequence to PlayNextValidLine to DisplayLine, then back through OnAdvance or
 * OnChoiceSelected into PlayNextValidLine. When the index passes the last line, EndDialogue hides
 * the panel. Starting, ending and each picked choice ID are broadcast as static events, and a
 * single instance is kept reachable through Instance.
 */
using System;
using UnityEngine;

namespace Zenravo.DialogueSystem
{
    public class DialogueRunner : MonoBehaviour
    {
        [SerializeField] private DialogueUIController uiController;

        private DialogueSequence currentSequence;
        private int currentLineIndex;
        private GameObject currentNPC;
        /// <summary>
        /// Starts true so DialogueEnded reports no dialogue before any sequence begins;
        /// StartSequence clears it and EndDialogue sets it again.
        /// </summary>
        private bool _dialogueEnded = true;

        public static event Action<GameObject> OnDialogueStarted;
        public static event Action<GameObject> OnDialogueEnded;
        public static event Action<string> OnChoicePicked;

        public static DialogueRunner Instance { get; private set; }

        public DialogueLine CurrentLine { get; private set; }

        /// <summary>
        /// True only once the panel is inactive as well, since Hide leaves the panel active until
        /// its shrink tween completes.
        /// </summary>
        public bool DialogueEnded => _dialogueEnded && !uiController.IsVisible;

        private void Awake()
        {
            // A second runner destroys its own GameObject and leaves the first as Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            _dialogueEnded = true;
        }

        public void StartSequence(DialogueSequence sequence, GameObject npc)
        {
            currentNPC = npc;
            // The start event also fires on every jump into another sequence, because jumps call
            // this method again.
            OnDialogueStarted?.Invoke(npc);
            _dialogueEnded = false;

            currentSequence = sequence;
            currentLineIndex = 0;
            PlayNextValidLine();
        }

        public void StartSequence(DialogueSequence sequence)
        {
            StartSequence(sequence, null);
        }

        private void PlayNextValidLine()
        {
            // Running past the end ends the dialogue, including an empty list or a jump index at
            // or beyond Count.
            if (currentLineIndex >= currentSequence.lines.Count)
            {
                EndDialogue();
                return;
            }

            DialogueLine line = currentSequence.lines[currentLineIndex];
            // CurrentLine is set even for a line that is then skipped; the UI's skip-typing path
            // reads it.
            CurrentLine = line;

            // Skip lines whose conditions are not met
            if (!DialogueConditionsEvaluator.AreConditionsMet(line.conditions))
            {
                currentLineIndex++;
                // Each failing line recurses once, so three failing lines in a row go three calls
                // deep before a line is shown or the dialogue ends.
                PlayNextValidLine();
                return;
            }

            uiController.DisplayLine(line, OnAdvance, OnChoiceSelected);
        }

        private void OnAdvance()
        {
            // Advance callbacks that arrive after the dialogue has ended are ignored.
            if (_dialogueEnded) return;

            DialogueLine line = currentSequence.lines[currentLineIndex];
            // The line's effects run before any jump, targeting the NPC passed to StartSequence.
            DialogueEffectsExecutor.ApplyEffects(line.effects, currentNPC);

            if (line.jumpToSequence)
            {
                StartSequence(line.jumpToSequence, currentNPC);
                return;
            }

            // A non-negative jumpToLineIndex moves within the current sequence, so 0 replays from
            // the first line; any negative value goes to the next line.
            if (line.jumpToLineIndex >= 0) currentLineIndex = line.jumpToLineIndex;
            else currentLineIndex++;

            PlayNextValidLine();
        }

        private void OnChoiceSelected(int choiceIndex)
        {
            // choiceIndex is a position among the choices that passed their conditions, not among
            // all of the line's choices, so it is resolved through the UI controller's filtered
            // list.
            DialogueChoice choice = DialogueUIController.Instance.GetValidChoiceAt(choiceIndex);

            OnChoicePicked?.Invoke(choice.choiceID);
            DialogueEffectsExecutor.ApplyEffects(choice.effects, currentNPC);

            if (choice.jumpToSequence)
            {
                StartSequence(choice.jumpToSequence, currentNPC);
                return;
            }

            if (choice.jumpToLineIndex >= 0) currentLineIndex = choice.jumpToLineIndex;
            else currentLineIndex++;

            PlayNextValidLine();
        }

        private void EndDialogue()
        {
            OnDialogueEnded?.Invoke(currentNPC);
            uiController.Hide();
            _dialogueEnded = true;
            Debug.Log("Dialogue ended.");
        }
    }
}
