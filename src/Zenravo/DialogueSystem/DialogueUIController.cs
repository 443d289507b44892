/*
 * Presents dialogue lines: it pops the panel open, fills in the speaker name and portrait, types
 * the text one character at a time, then either builds selectable choice buttons or waits for an
 * advance. DialogueRunner supplies the line and two callbacks on each DisplayLine. OnInputNext,
 * OnInputUp and OnInputDown skip typing, move the highlight, confirm a choice or advance. Choice
 * indices passed back are positions in validChoices, which GetValidChoiceAt resolves. Hide plays a
 * shrink tween and deactivates the panel only when it completes, and isHiding lets a new Show
 * cancel that tween.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DialogueSystem;

namespace Zenravo.DialogueSystem
{
    public class DialogueUIController: MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private GameObject dialoguePanel;
        [SerializeField] private TextMeshProUGUI speakerNameText;
        [SerializeField] private TextMeshProUGUI dialogueText;
        [SerializeField] private Image portraitImage;
        [SerializeField] private Transform choicesContainer;
        [SerializeField] private ChoiceOptionUI choicePrefab;
        [SerializeField] private GameObject selectTutorialText;
        [SerializeField] private GameObject skipTutorialText;

        [Header("Settings")]
        [SerializeField] private float tweenAnimationDuration = 0.4f;
        [SerializeField] private float typingSpeed = 0.02f;

        [Header("Audio")]
        [SerializeField] private Zenravo.Audio.AudioConfigSO _submitSound;
        [SerializeField] private Zenravo.Audio.AudioConfigSO _selectSound;
       

        private System.Action onAdvance;
        private System.Action<int> onChoiceSelected;
        private bool inputEnabled;
        private bool isLineFullyShown;
        private string currentFullText;
        private Coroutine typewriterCoroutine;
        private bool isHiding;

        /// <summary>
        /// Filled in the same loop as validChoices, so index i in one list matches index i in the
        /// other.
        /// </summary>
        private List<ChoiceOptionUI> activeChoices = new List<ChoiceOptionUI>();
        /// <summary>
        /// -1 means no choice is highlighted.
        /// </summary>
        private int selectedIndex = -1;
        private List<DialogueChoice> validChoices = new List<DialogueChoice>();

        public static DialogueUIController Instance { get; private set; }

        public bool IsVisible => dialoguePanel.activeSelf;
        public bool IsTyping { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this) Destroy(gameObject);
            else Instance = this;

            // The panel starts hidden, so IsVisible is false until the first line is shown.
            dialoguePanel.SetActive(false);
        }

        public void DisplayLine(DialogueLine line, System.Action onAdvanceCallback, System.Action<int> onChoiceCallback)
        {
            Show();

            // Set Basic Data
            speakerNameText.text = string.IsNullOrEmpty(line.speakerName) ? "" : line.speakerName;

            // Handle Portrait
            if (line.portrait)
            {
                portraitImage.gameObject.SetActive(true);
                portraitImage.sprite = line.portrait;
            }
            else portraitImage.gameObject.SetActive(false);

            // Kept apart from the typed text so ShowFullLine can write the whole line at once.
            currentFullText = line.text;
            isLineFullyShown = false;
            inputEnabled = false;

            onAdvance = onAdvanceCallback;
            onChoiceSelected = onChoiceCallback;

            // Buttons from the previous line are destroyed before the new line types; new ones are
            // built only after typing ends.
            ClearChoices();

            if(Zenravo.Core.ReferenceManager.Instance && Zenravo.Core.ReferenceManager.Instance.PlayerSoundSource)
            {
                Zenravo.Core.ReferenceManager.Instance.PlayerSoundSource.DialogueEvent(Zenravo.Audio.PlayerAudioEvents.DialogueAppear);
            }

            // Stopping any running typewriter keeps two coroutines from appending characters to
            // the same text.
            if (typewriterCoroutine != null) StopCoroutine(typewriterCoroutine);
            typewriterCoroutine = StartCoroutine(TypeLine(line));
        }
        private System.Collections.IEnumerator TypeLine(DialogueLine line)
        {
            dialogueText.text = "";
            isLineFullyShown = false;
            IsTyping = true;

            // Each character waits typingSpeed seconds, so a 50-character line at 0.02 takes about
            // one second.
            for (int i = 0; i < line.text.Length; i++)
            {
                dialogueText.text += line.text[i];

                yield return new WaitForSeconds(typingSpeed);
            }
            // When typing finishes on its own, it takes the same path as a skip.
            ShowFullLine(line);
        }
        public void ShowFullLine(DialogueLine line)
        {
            IsTyping = false;
            dialogueText.text = currentFullText;
            isLineFullyShown = true;
            
            // If none of the line's choices pass their conditions, activeChoices stays empty and
            // OnInputNext advances as it would for a plain line.
            if (line.choices != null && line.choices.Count > 0)
            {
                SetupChoices(line.choices);
            }
            else
            {
                inputEnabled = true;
            }
        }
        private void SetupChoices(List<DialogueChoice> choices)
        {
            validChoices.Clear();

            foreach (var choice in choices)
            {
                if (!DialogueConditionsEvaluator.AreConditionsMet(choice.conditions))
                    continue;

                validChoices.Add(choice);

                // Index in the filtered list: if the first of three choices fails its conditions,
                // the second gets 0 and the third gets 1.
                int localIndexForUI = validChoices.Count - 1;

                ChoiceOptionUI newChoiceOption = Instantiate(choicePrefab, choicesContainer);
                newChoiceOption.Initialize(choice.text, localIndexForUI, OnChoiceClicked);
                activeChoices.Add(newChoiceOption);
            }

            if (activeChoices.Count > 0)
            {
                if (selectTutorialText != null) selectTutorialText.SetActive(true);

                // The first visible choice is highlighted, so confirming without moving picks it.
                SetSelectedIndex(0);
                inputEnabled = true;
            }
        }

        public void OnInputNext()
        {
            // Input is ignored while the panel is inactive.
            if (!IsVisible) return;

            if (IsTyping == true)
            {
                if (typewriterCoroutine != null) StopCoroutine(typewriterCoroutine);
                // Skipping uses the runner's CurrentLine rather than a stored line, so the choices
                // built are those of the line the runner last set.
                ShowFullLine(DialogueRunner.Instance.CurrentLine);
            }
            else if (activeChoices.Count > 0)
            {
                // While choices are shown, confirming picks the highlighted one instead of
                // advancing.
                SelectCurrentChoice();
            }
            else
            {
                onAdvance?.Invoke();
                
            }
        }
        public void OnInputUp()
        {
            if (activeChoices.Count == 0) return;

            // Wraps upward: with 3 choices at index 0, (0 − 1 + 3) % 3 = 2 selects the last one,
            // and adding Count keeps the operand non-negative.
            int newIndex = (selectedIndex - 1 + activeChoices.Count) % activeChoices.Count;
            SetSelectedIndex(newIndex);
        }
        public void OnInputDown()
        {
            if (activeChoices.Count == 0) return;

            // Wraps downward: at index 2 of 3, (2 + 1) % 3 = 0.
            int newIndex = (selectedIndex + 1) % activeChoices.Count;
            SetSelectedIndex(newIndex);
        }
        private void SelectCurrentChoice()
        {
            onChoiceSelected?.Invoke(selectedIndex);
        }
        public void SetSelectedIndex(int index)
        {
            // An out-of-range index is ignored and the current highlight is kept.
            if (index < 0 || index >= activeChoices.Count) return;

            for (int i = 0; i < activeChoices.Count; i++)
            {
                activeChoices[i].SetSelectedVisual(i == index);
            }

            selectedIndex = index;
        }
        private void OnChoiceClicked(int index)
        {
            // A click first moves the highlight to the clicked button, so mouse and keyboard picks
            // share one path.
            SetSelectedIndex(index);
            SelectCurrentChoice();
        }

        private void Show()
        {
            if (dialoguePanel.activeSelf && !isHiding) return;

            // Returns early when already open, so consecutive lines don't replay the pop. A hide
            // still shrinking the panel is killed, so its completion can't close a new dialogue.
            // The panel grows from 10% scale with an overshooting ease.
            isHiding = false;
            dialoguePanel.transform.DOKill();
            dialoguePanel.transform.localScale = Vector3.one * 0.1f;
            dialoguePanel.SetActive(true);
            dialoguePanel.transform.DOScale(1f, tweenAnimationDuration).SetEase(Ease.OutBack);
        }
        public void Hide()
        {
            if (Zenravo.Core.ReferenceManager.Instance && Zenravo.Core.ReferenceManager.Instance.PlayerSoundSource)
            {
                Zenravo.Core.ReferenceManager.Instance.PlayerSoundSource.DialogueEvent(Zenravo.Audio.PlayerAudioEvents.DialogueDisappear);
            }
            isHiding = true;
            // The panel stays active while it shrinks, so IsVisible and input still respond until
            // the tween completes.
            dialoguePanel.transform.DOScale(0.1f, tweenAnimationDuration).SetEase(Ease.InBack).OnComplete(() =>
            {
                dialoguePanel.SetActive(false);
            });
            // Choice buttons are destroyed at once, even while the panel is still shrinking.
            ClearChoices();
        }

        private void ClearChoices()
        {
            foreach (var choice in activeChoices)
            {
                Destroy(choice.gameObject);
            }
            activeChoices.Clear();

            selectedIndex = -1;

            if (selectTutorialText != null) selectTutorialText.SetActive(false);
        }

        public DialogueChoice GetValidChoiceAt(int index)
        {
            // Returns null for any index outside the filtered list, including the -1 held when
            // nothing is highlighted.
            if (index < 0 || index >= validChoices.Count) return null;
            return validChoices[index];
        }
        public void SetTutorialVisibility(bool visible)
        {
            // Only hiding is handled; passing true changes nothing.
            if (visible == false)
            {
                if (selectTutorialText != null) selectTutorialText.SetActive(false);
                if (skipTutorialText != null) skipTutorialText.SetActive(false);
            }
        }
    }
}
