/*
 * Always-interactable button that asks the parent MusicSequenceManager, found in Awake, to play
 * back the melody.
 */
using UnityEngine;
using Zenravo.Core;

namespace Zenravo.Puzzles
{
    public class MelodyPlaybackButton : MonoBehaviour, IInteractable
    {
        public bool IsInteractable => true;
        private MusicSequenceManager _sequenceManager;
        public void Awake()
        {
            _sequenceManager = GetComponentInParent<MusicSequenceManager>();
        }
        public void Interact(GameObject agent)
        {
            _sequenceManager.PlayMelody();
        }
    }
}
