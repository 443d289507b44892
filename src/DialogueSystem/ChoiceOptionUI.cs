using System;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace DialogueSystem
{
    using Zenravo.DialogueSystem;
    public class ChoiceOptionUI : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI textMesh;
        private int index;
        private Action<int> onSelected;

        /// <summary>
        /// Call before any pointer event. Until then the index is 0, and clicks do nothing.
        /// </summary>
        public void Initialize(string text, int index, Action<int> callback)
        {
            textMesh.text = text;
            this.index = index;
            this.onSelected = callback;
        }

        // Called by the manager when keyboard focus changes
        public void SetSelectedVisual(bool selected)
        {
            textMesh.color = selected ? Color.yellow : Color.white;
        }

        // --- Track Mouse Hover ---
        public void OnPointerEnter(PointerEventData eventData)
        {
            // The moment the mouse touches this text, tell the manager to highlight it
            DialogueUIController.Instance.SetSelectedIndex(index);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A null callback makes clicks do nothing, but hovering still moves the highlight.
            onSelected?.Invoke(index);
        }
    }
}
