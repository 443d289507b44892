/*
 * Singleton for the note popup and the collected-item label. Each ShowNotePanel overload sets
 * either text or a photo, kills running tweens on the panel, activates it and scales it up from
 * zero. HideNotePanel scales the panel down and deactivates it, along with the photo, when the
 * tween ends. Only the text overload plays the open sound.
 */
using UnityEngine;
using TMPro;
using Zenravo.Core.Events;
using Zenravo.Audio;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{

    public static UIManager Instance;

    [SerializeField] private TextMeshProUGUI _collectedItemText;
    [SerializeField] private GameObject _noteUIPanel;
    [SerializeField] private TextMeshProUGUI _noteContentText;
    [SerializeField] private Image _noteContentPhoto;

    [Header("Audio")]
    [SerializeField] private AudioEventChannel _audioChannel;
    [SerializeField] private AudioConfigSO _noteOpenAudio;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void ShowNotePanel(string noteContent)
    {
        PlayNoteOpenSound();
        
        _noteContentText.text = noteContent;
        // Killing tweens first stops a pending hide from deactivating the panel just after it was
        // reopened.
        _noteUIPanel.transform.DOKill();
        _noteUIPanel.SetActive(true);
        _noteUIPanel.transform.localScale = Vector3.zero;
        _noteUIPanel.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
    }

    public void ShowNotePanel(Sprite photoNote)
    {
        _noteContentPhoto.sprite = photoNote;
        _noteContentPhoto.gameObject.SetActive(true);

        _noteUIPanel.transform.DOKill();
        _noteUIPanel.SetActive(true);
        _noteUIPanel.transform.localScale = Vector3.zero;
        _noteUIPanel.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack);
    }

    private void PlayNoteOpenSound()
    {
        if (_audioChannel && _noteOpenAudio)
        {
            // The sound plays at the main camera when there is one, otherwise at this object.
            Vector3 listenerPos = Camera.main ? Camera.main.transform.position : transform.position;
            _audioChannel.PlayOneShotRaise(_noteOpenAudio, listenerPos);
        }
    }

    public void HideNotePanel()
    {
        _noteUIPanel.transform.DOScale(0, 0.2f).SetEase(Ease.InBack).OnComplete(() => 
        {
            _noteUIPanel.SetActive(false);
            // The photo object is switched off only here, once the close tween has finished.
            _noteContentPhoto.gameObject.SetActive(false);
        });

    }

    public void UpdateCollectedItemText(string collectedItemText)
    {
        _collectedItemText.text = collectedItemText;
    }
}
