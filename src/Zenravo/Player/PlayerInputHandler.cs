/*
 * Routes InputReader events to movement, interaction, chain swing, clone recorder or dialogue UI,
 * depending on the single InputState field. Pressing the clone button while grounded stops time
 * and spawns a hologram that the stick steers within a radius of the player. Releasing it
 * snapshots the active time-loop zone and spawns a clone; once the clone has materialized, a
 * recorder captures the stick, jump and interact input. Possession ends on a second clone press or
 * when the TimeManager timer stops. Ending it resets the zone, replays the clip on a new clone at
 * the saved start pose, and hands control back. Camera-channel reports pick which Cinemachine
 * camera UpdateCameraState raises and what it follows.
 */
using DG.Tweening;
using UnityEngine;
using Zenravo.Cloning;
using Zenravo.Core;
using Zenravo.Core.Events;
using Zenravo.Effects; // [‰øÆÂæ©] Ë£ú‰∏ä Effects ÂëΩÂêçÁ©∫Èñì‰ª•Á¢∫‰øùÊè°ÊääÊéßÂà∂ÁîüÊïàÊ≠£Â∏∏
using Zenravo.TimeLoop;
using Zenravo.DialogueSystem;

using Unity.Cinemachine;
using System; // Áî®Êñº Action

namespace Zenravo.Player
{
    public class PlayerInputHandler : MonoBehaviour
    {
        // ÈÅäÊà≤ÁãÄÊÖãÊ©üÊ®°Âºè - ÂÆöÁæ©Áé©ÂÆ∂ÁöÑÂêÑÁ®ÆË°åÁÇ∫Ê®°Âºè
        private enum InputState
        {
            Normal,             // Ê≠£Â∏∏ÈÅäÊà≤ÁãÄÊÖãÔºöÂèØ‰ª•ÁßªÂãï„ÄÅË∑≥Ë∫ç„ÄÅ‰∫íÂãï
            Hologram,           // ÂÖ¨‰ªΩÊäïÂΩ±ÁãÄÊÖãÔºöÊ≠£Âú®ÊéßÂà∂ÊäïÂΩ±‰ΩçÁΩÆ
            ControllingClone,    // Èôç‰∏∞ÁãÄÊÖãÔºöÊ≠£Âú®ÊéßÂà∂ÂÖ¨‰ªΩÈÄ≤Ë°åÊåá‰ª§Ë®òÈåÑ
            /// <summary>
            /// Entered from DialogueRunner's start event; the state held before it is kept in
            /// _stateBeforeDialogue and restored when the dialogue ends.
            /// </summary>
            Dialogue,
            /// <summary>
            /// Set and cleared by the chain swing's start and stop events; while in it, Update
            /// feeds the stored stick vector to SwingMove every frame.
            /// </summary>
            Swinging,
            /// <summary>
            /// Entered when an interact press in Normal leaves the player holding a cable; Update
            /// drops back to Normal once PlayerInteraction no longer holds one.
            /// </summary>
            GrabbingCable
        }

        [Header("References")]
        [SerializeField] private InputReader _input;
        [SerializeField] private PlayerMovement _playerMovement;
        [SerializeField] private PlayerInteraction _playerInteraction;
        [SerializeField] private AgentChainSwing _chainSwing;
        [SerializeField] private LineRenderer _lr;
        /// <summary>
        /// Units per real-time second; HandleHologramMovement multiplies by unscaled delta time, so
        /// the hologram still moves at this rate whatever Time.timeScale is.
        /// </summary>
        [SerializeField] private float _hologramMoveSpeed = 5f;
        /// <summary>
        /// Radius around the player's own position that HandleHologramMovement clamps the
        /// hologram's target position to.
        /// </summary>
        [SerializeField] private float _hologramMaxDistance = 10f;
        /// <summary>
        /// Overwritten with whichever camera UpdateCameraState last raised to priority 20.
        /// </summary>
        [SerializeField] private CinemachineCamera _camera;
        private AgentSoundSource _playerSoundSource;

        [Header("Clone Settings")]
        [SerializeField] private GameObject _cloneHologramPrefab;
        [SerializeField] private GameObject _clonePrefab;
        /// <summary>
        /// Layers that the hologram's short raycasts treat as walls, ceilings and floors.
        /// </summary>
        [SerializeField] private LayerMask _groundLayer;

        // ÁãÄÊÖãËàáÁâ©‰ª∂ÂºïÁî®
        private InputState _currentState = InputState.Normal; // Áï∂ÂâçÁé©ÂÆ∂ËôïÊñºÁöÑÁãÄÊÖã
        private InputState _stateBeforeDialogue;              // ÈÄ≤ÂÖ•Â∞çË©±ÂâçÁöÑÁãÄÊÖãÔºàÁî®ÊñºÊÅ¢Âæ©Ôºâ
        private GameObject _currentHologram;                 // Áï∂ÂâçÊäïÂΩ±Áâ©‰ª∂ÂØ¶‰æã
        /// <summary>
        /// Latest stick value, stored in every state so that swinging, hologram steering and
        /// ExitSwingState can read it outside OnMove.
        /// </summary>
        private Vector2 _currentInputVector;

        /// <summary>
        /// Exists only after the pending clone has finished materializing; receives the stick, jump
        /// and interact input while possessing.
        /// </summary>
        private CloneRecorder _activeRecorder;          // ÁõÆÂâçÊ≠£Âú®ÈåÑË£ΩÊåá‰ª§ÁöÑÂÖ¨‰ªΩ
        /// <summary>
        /// The replay clone; it stays in the scene until the next clone press dematerializes it.
        /// </summary>
        private GameObject _activePlaybackClone;       // ÈÄôÂÄã Player Êâ≠ÈÅéÁöÑÈÖçÂΩ±
        /// <summary>
        /// Holds the clone between instantiation and the end of its materialize effect; set to null
        /// once a recorder takes it over or once it is discarded.
        /// </summary>
        private GameObject _pendingClone;              // „ÄêÊñ∞Â¢û„ÄëÊ≠£Âú®ÁîüÊàêÂãïÁï´Ôºå‰ΩÜÈÇÑÊ≤íÈñãÂßãÈåÑÂΩ±ÁöÑÁâ©‰ª∂
        /// <summary>
        /// Saved from the hologram when possession starts, so the replay clone can later be spawned
        /// where the recorded clone began.
        /// </summary>
        private Vector3 _cloneStartPosition;           // ÈåÑË£ΩÈñãÂßãÊôÇÁöÑ‰ΩçÁΩÆ
        private Quaternion _cloneStartRotation;        // ÈåÑË£ΩÈñãÂßãÊôÇÁöÑÊóãËΩâ

        // --- ÊîùÂΩ±Ê©üÂàáÊèõËÆäÊï∏ ---
        private bool _isWatching = false;
        /// <summary>
        /// Last camera the camera channel reported for this player's own GameObject.
        /// </summary>
        private CinemachineCamera _playerRoomCam;
        /// <summary>
        /// Last camera reported for any current clone; when possession starts it is copied from the
        /// player's camera so both share a room until a new report arrives.
        /// </summary>
        private CinemachineCamera _cloneRoomCam;
        /// <summary>
        /// The camera currently held at priority 20; UpdateCameraState drops it back to 10 and
        /// clears its Follow before choosing again.
        /// </summary>
        private CinemachineCamera _currentHighPriorityCam;
        /// <summary>
        /// Taken from the hologram, whose x scale carries the facing set while it was steered.
        /// </summary>
        private Vector3 _cloneStartScale;              // „ÄêÊñ∞Â¢û„ÄëË®òÈåÑÂÖ¨‰ªΩÁöÑÂ§ßÂ∞è
        /// <summary>
        /// True for the whole possession, including the stretch where the clone is still
        /// materializing and _activeRecorder is null.
        /// </summary>
        public bool IsRecording => _currentState == InputState.ControllingClone;

        /// <summary>
        /// The channel reports which camera covers a given agent; OnCameraEvent sorts those reports
        /// into player and clone cameras.
        /// </summary>
        [Header("Events")]
        [SerializeField] private CameraEventChannel _cameraChannel;

        // Èö®ÊôÇÂõûÂ†± Normal
        private void Awake()
        {
            // Ë®ªÂÜäÂà∞‰∏≠Â§Æ
            if (ReferenceManager.Instance) ReferenceManager.Instance.RegisterInputHandler(this);

            _playerSoundSource = GetComponent<AgentSoundSource>();

            // Falls back to a component on the same GameObject when none was assigned, so that
            // OnEnable can subscribe to its swing start and stop events.
            if (!_chainSwing) _chainSwing = GetComponent<AgentChainSwing>();
        }

        /// <summary>
        /// Each subscription here has a matching removal in OnDisable; a handler added to only one
        /// of the two would keep reacting after the component is disabled.
        /// </summary>
        private void OnEnable()
        {
            // Ë®ÇÈñ± InputReader Ë®äËôüÔºö‰ΩøÁî® C# ‰∫ã‰ª∂Èò≤Ê≠¢ MissingReferenceException
            _input.MoveEvent += OnMove;
            _input.JumpEvent += OnJump;
            _input.JumpCancelledEvent += OnJumpCancelled;
            _input.InteractEvent += OnInteract;
            _input.InteractCancelledEvent += OnInteractCancelled;
            _input.CloneEvent += OnClonePressed;     // Â∞çÊáâÊåâÈçµÊåâ‰∏ã (RB / E)
            _input.CloneCancelledEvent += OnCloneReleased;
            _input.WatchEvent += OnWatchPressed;
            _input.WatchCancelledEvent += OnWatchReleased;
            _input.NextEvent += OnDialogueNext;
            _input.NavigateEvent += OnDialogueNavigate;
            _input.SubmitEvent += OnDialogueSubmit;
            // These are static events, so without the removal in OnDisable they would keep calling
            // this component after it is destroyed.
            DialogueRunner.OnDialogueStarted += EnterDialogueState;
            DialogueRunner.OnDialogueEnded += ExitDialogueState;

            // Ë®ÇÈñ±ÊîùÂΩ±Ê©üÂàáÊèõ‰∫ã‰ª∂
            if (_cameraChannel != null) _cameraChannel.OnEventRaised += OnCameraEvent;

            // --- Êì∫ÂãïÊå™ÊâéÁõ∏ÈóúÁõ£ÊéßÊ©üÂà∂ ---
            if (_chainSwing != null)
            {
                _chainSwing.OnStartSwinging += EnterSwingState;
                _chainSwing.OnStopSwinging += ExitSwingState;
            }

        }

        private void OnDisable()
        {
            // ÂèñÊ∂àË®ÇÈñ±ÔºöÈÅøÂÖçÂ†¥ÊôØÂàáÊèõÊàñÁâ©‰ª∂Èä∑ÊØÄÂæåÂõûÂë®Âá∫ÈåØ
            _input.MoveEvent -= OnMove;
            _input.JumpEvent -= OnJump;
            _input.JumpCancelledEvent -= OnJumpCancelled;
            _input.InteractEvent -= OnInteract;
            _input.InteractCancelledEvent -= OnInteractCancelled;
            _input.CloneEvent -= OnClonePressed;     // Â∞çÊáâÊåâÈçµÊåâ‰∏ã (RB / E)
            _input.CloneCancelledEvent -= OnCloneReleased;
            _input.WatchEvent -= OnWatchPressed;
            _input.WatchCancelledEvent -= OnWatchReleased;
            _input.NextEvent -= OnDialogueNext;
            _input.NavigateEvent -= OnDialogueNavigate;
            _input.SubmitEvent -= OnDialogueSubmit;
            DialogueRunner.OnDialogueStarted -= EnterDialogueState;
            DialogueRunner.OnDialogueEnded -= ExitDialogueState;

            if (_cameraChannel != null) _cameraChannel.OnEventRaised -= OnCameraEvent;
            if (_chainSwing != null)
            {
                _chainSwing.OnStartSwinging -= EnterSwingState;
                _chainSwing.OnStopSwinging -= ExitSwingState;
            }
        }

        private void Update()
        {
            // Resyncs with PlayerInteraction each frame, so a cable that stops being held by any
            // route returns input to Normal.
            if (_currentState == InputState.GrabbingCable)
                if (!_playerInteraction.IsHoldingCable)
                    _currentState = InputState.Normal;

            // „ÄêÊñ∞Â¢û„ÄëÊìç‰ΩúÈÅéÁ®ã‰∏≠ÊåÅÁ∫åÁµ¶‰∫àÊã†Áπ©Ëº∏ÂÖ•ÔºåËÆìÂçäÂæëÈö®Áé©ÂÆ∂ÁßªÂãïË∑üÈö®
            if (_currentState == InputState.Swinging)
            {
                // ‰ΩøÁî® Interface Áµ±‰∏ÄË™øÁî®
                _chainSwing.SwingMove(_currentInputVector);
            }

            // ÊäïÂΩ± (Hologram) ÁãÄÊÖã‰∏ãÁöÑ UnScale ÁßªÂãï
            if (_currentState == InputState.Hologram && _currentHologram != null)
            {
                // Only runs in Hologram state with a live hologram; once the hologram is destroyed
                // at possession start, this branch is never reached because the state has changed.
                HandleHologramMovement();
            }

            // ÊôÇÂÅúÂÄíÊï∏ÁµêÊùüÔºåÁ´ãÂàªÂæ©Ê≠∏ÊéßÂà∂
            if (_currentState == InputState.ControllingClone)
            {
                // Ë≠∑ÊâàÔºöÂ¶ÇÊûúÈÇÑÂú®Á≠âÂãïÁï´ÊîæÈÄÅÔºåÁµïÂ∞ç‰∏çË¶ÅÊèêÂâçÂõûÂá∫ÊéßÂà∂Ê¨ä
                if (_pendingClone != null) return;

                // Reached only after the clone has finished materializing, because of the pending
                // check above. The timer is started in OnCloneMaterializeComplete, so before that
                // point it may not be running yet. Checking it earlier could end the possession
                // before recording begins.
                if (TimeManager.Instance && !TimeManager.Instance.isRunning)
                {
                    ReturnControlToPlayer();
                }
            }

        }

        // --- Ëº∏ÂÖ•ËôïÁêÜÊñπÊ≥ïÂÆö‰πâ ---

        private void OnMove(Vector2 input)
        {
            // „Äê‰øùÈö™Ê™î„ÄëÂ¶ÇÊûúÊ≠£Âú®ÈñãÂÆüÁÆ±ÔºåÂº∑Âà∂ÈéñËº™Ôºå‰∏çÊé•ÂèóÊñπÂêë
            if (_playerInteraction != null && _playerInteraction.IsReadingNote)
            {
                // While a note is open both the movement and the stored vector are zeroed, so
                // swinging and hologram steering also get no stick input.
                _playerMovement.SetInputVector(Vector2.zero);
                _currentInputVector = Vector2.zero;
                return;
            }

            _currentInputVector = input;
            // Dialogue, Hologram and Swinging forward nothing here; hologram and swing movement
            // read _currentInputVector from Update instead.
            switch (_currentState)
            {
                case InputState.Normal:
                case InputState.GrabbingCable:
                    _playerMovement.SetInputVector(input);
                    break;
                case InputState.ControllingClone:
                    if (_activeRecorder) _activeRecorder.SetMoveInput(input);
                    break;
                default: break;
            }

        }

        private void OnJump()
        {
            // „Äê‰øùÈö™Ê™î„ÄëÂ¶ÇÊûúÊ≠£Âú®ÈñãÂÆüÁÆ±ÔºåÂº∑Âà∂ÈéñÊ≠ªË∑≥Ë∫çÊåá‰ª§
            if (_playerInteraction != null && _playerInteraction.IsReadingNote) return;

            // A swing jump passes the current stick direction to the chain swing; Hologram and
            // Dialogue ignore jump entirely.
            switch (_currentState)
            {
                case InputState.Normal:
                case InputState.GrabbingCable:
                    _playerMovement.TryJump();
                    break;
                case InputState.ControllingClone:
                    if (_activeRecorder) _activeRecorder.TriggerJump();
                    break;
                case InputState.Swinging:
                    _chainSwing.SwingJump(_currentInputVector);
                    break;
                default: break;
            }
        }

        private void OnJumpCancelled()
        {
            // GrabbingCable has no case here, unlike in OnJump, so releasing jump while holding a
            // cable does not call CancelJump.
            switch (_currentState)
            {
                case InputState.Normal:
                    // 2. Ë∑≥Ë∫çÁµÇÊ≠¢Ôºö‰∏≠Êñ∑ÊªØÁ©∫
                    _playerMovement.CancelJump();
                    break;
                case InputState.ControllingClone:
                    if (_activeRecorder) _activeRecorder.CancelJump();
                    break;
                default:
                    // Swinging ÁãÄÊÖã‰∏ãÈÄöÂ∏∏‰∏çÈúÄË¶ÅËôïÁêÜÈ¨ÜÈñãË∑≥ÈçµÔºàÊúâ‰∫õÈÅäÊà≤‰ªãÈù¢È¨ÜÈñãË∑≥Ë∫çÊúÉÂ∞éËá¥ÊèêÈ´îËêΩÂú∞ÈÇèËºØÔºâ
                    break;
            }
        }

        private void OnInteract()
        {
            // In Normal, TryInteract may grab a cable, open a note or use something else; the
            // state and the movement lock are then read back from PlayerInteraction straight away.
            switch (_currentState)
            {
                case InputState.Normal:
                    _playerInteraction.TryInteract();
                    if (_playerInteraction.IsHoldingCable)
                        _currentState = InputState.GrabbingCable;
                    // A note opened while walking locks movement at once, not on the next move
                    // event.
                    if (_playerInteraction.IsReadingNote)
                        _playerMovement.SetInputVector(Vector2.zero);
                    return;
                // A second interact press while holding a cable lets go of it.
                case InputState.GrabbingCable:
                    _playerInteraction.StopInteract();
                    _currentState = InputState.Normal;
                    return;
                case InputState.ControllingClone:
                    if (_activeRecorder)
                        _activeRecorder.TriggerInteract();
                    return;
                default:
                    break;
            }
        }

        private void OnInteractCancelled()
        {
            // Releasing interact in Normal calls StopInteract; releasing it in GrabbingCable does
            // nothing, so a cable stays held until interact is pressed again.
            switch (_currentState)
            {
                case InputState.Normal:
                    _playerInteraction.StopInteract();
                    break;
                case InputState.ControllingClone:
                    if (_activeRecorder) _activeRecorder.CancelInteract();
                    break;
            }
        }

        // „Äê‰øÆÊîπ„ÄëÊåâ‰∏ãÈçµÔºöÁîüÊàêÊäïÂΩ±
        private void OnClonePressed()
        {
            // „Äê‰øùÈö™Ê™î„ÄëÂ¶ÇÊûúÊ≠£Âú®ÈñãÂÆüÁÆ±ÔºåÂº∑Âà∂ÈéñÊ≠ªÈçãÈçãÈçµÁöÑÂêÑÁ®ÆË°åÁÇ∫
            if (_playerInteraction != null && _playerInteraction.IsReadingNote) return;

            // While a replay clone exists, a press only removes that clone and lets the camera
            // fall back to the player's room camera. A further press is then needed to start a new
            // hologram.
            if (_activePlaybackClone)
            {
                DematerializeAndDestroy(_activePlaybackClone);
                _activePlaybackClone = null;
                UpdateCameraState();
                return;
            }

            // A press during possession ends the recording early, with the same result as the
            // timer running out.
            if (_currentState == InputState.ControllingClone)
            {
                ReturnControlToPlayer();
                return;
            }

            // A new hologram can be started only from Normal with the player grounded; Dialogue,
            // Swinging, GrabbingCable and an already active Hologram all ignore the press.
            if (_currentState != InputState.Normal) return;

            if (!_playerMovement.IsGrounded) return;

            if (TimeFXManager.Instance) TimeFXManager.Instance.EnterTimeStop();

            _currentState = InputState.Hologram;
            // Movement is stopped and any held interaction is released, so the player body stays
            // put while the hologram is steered.
            _playerMovement.ForceStop();
            // „ÄêÊñ∞Â¢û„ÄëÈÄ≤ÂÖ•Êò†ÂΩ±ÁãÄÊÖãÂâçÔºåÁü≠Ë∑ØÂåÖËµ∑Ë∫¨ÁãÄÊÖã
            _playerInteraction.StopInteract();

            if (_cloneHologramPrefab)
            {
                // Destroying any leftover hologram keeps at most one instance alive.
                if (_currentHologram) Destroy(_currentHologram);
                _currentHologram = Instantiate(_cloneHologramPrefab, transform.position, Quaternion.identity);
                
            }

            if (_lr) _lr.enabled = true;
            if (CloneSpawner.Instance)
            {
                // CloneSpawner is given both the hologram and this player before DrawTether is
                // called.
                CloneSpawner.Instance.CurrentHologram = _currentHologram;
                CloneSpawner.Instance.CurrentSpawner = this.gameObject;
                CloneSpawner.Instance.DrawTether();
            }

            // Fmod Cloning event
            _playerSoundSource.CloningEvent(0);
        }

        // Êñ∞Â¢ûÊîæÈñãÊåâÈçµÔºöËß¶ÁôºÂª∫Á´ã
        private void OnCloneReleased()
        {
            // Only a release that follows a successful hologram start creates the clone; releases
            // in any other state are ignored.
            if (_currentState != InputState.Hologram) return;

            StartPossessingClone();
        }

        // Âª∫Á´ãÂÖ¨‰ªΩ‰∏¶ÈÄ≤ÂÖ•ÈåÑË£ΩÊåá‰ª§ÁãÄÊÖã
        private void StartPossessingClone()
        {
            // The state switches first, so IsRecording and UpdateCameraState already see a
            // possession while the clone is still materializing.
            _currentState = InputState.ControllingClone;
            if (_lr) _lr.enabled = false;
            // 1. ÂÖàË®òÈåÑÁï∂ÂâçÂçÄÂüüÁöÑÊâÄÊúâ‰∏≤Ê∏ÖË≥áÊñô
            if (TimeLoopZone.ActiveZone != null)
            {
                // The snapshot is taken before the clone exists; the matching ResetZoneState call
                // on the active zone is in ReturnControlToPlayer.
                TimeLoopZone.ActiveZone.SaveZoneState();
            }
            // 2. ÈÄ≤ÂÖ•ÂõûÊ≠∏ÊôÇÈñìÊµÅÈÄüÔºå‰ΩÜ Player Timer ‰æùÁÑ∂ÊöÇÂÅú
            if (TimeFXManager.Instance) TimeFXManager.Instance.EnterRecording();

            // Ë®òÈåÑÈÄôË£°ÁöÑ‰ΩçÁΩÆËàáÁ∏ÆÊîæË≥áË®ä
            _cloneStartPosition = _currentHologram.transform.position;
            // The hologram's pose is saved here because the hologram is destroyed a few lines
            // below, and the replay clone is later spawned at this pose.
            _cloneStartRotation = _currentHologram.transform.rotation;
            _cloneStartScale = _currentHologram.transform.localScale;

            //  Instantiate ClonePrefab
            _pendingClone = Instantiate(_clonePrefab, _currentHologram.transform.position, Quaternion.identity);
            // ÂêåÊ≠•Âü∫Recorder ÂÑ≤Â≠ò Á∏ÆÊîæ‰ΩîÂ≠òÊØîÁöÑ Info
            _pendingClone.transform.localScale = _currentHologram.transform.localScale;
            // Destroying the hologram here leaves Update with nothing to steer; from this point
            // only the pending clone represents the possession.
            Destroy(_currentHologram);
            
            MaterializeController materializer = _pendingClone.GetComponent<MaterializeController>();

            // Recording starts only when materializing finishes. Without a MaterializeController
            // the callback runs at once, before the camera code below, so the camera then follows
            // the recorder rather than the pending clone.
            if (materializer)
            {
                materializer.SetInvisible(); // Make materials and shaders invisible
                materializer.Materialize(OnCloneMaterializeComplete);
            }
            else
            {
                OnCloneMaterializeComplete();
            }
            // --- Ëá™ÂãïÈÄ£Êé•ÊîùÂΩ±Ê©üÈÇèËºØ ---
            // ÂàùÂßãÂåñÊôÇÔºåÂÖ¨‰ªΩÁπºÊâøÁé©ÂÆ∂ÁõÆÂâçÁöÑÊîùÂΩ±Ê©ü‰ΩçÁΩÆ
            if (_playerRoomCam != null) _cloneRoomCam = _playerRoomCam;
            // Until the camera channel reports a room for the clone, it shares the player's
            // camera. UpdateCameraState then follows the recorder, or the pending clone if it is
            // still materializing.
            UpdateCameraState();
        }

        // Áû¨ÈñìÂÅúÊ≠¢ÈåÑË£ΩÔºåÊääÊéßÂà∂Ê¨äÁãÄÊÖãÊÇÑÊÇÑÂàáÂõûÁµ¶Áé©ÂÆ∂
        private void ReturnControlToPlayer()
        {
            // Both OnClonePressed and Update call this; once the state has returned to Normal, any
            // further call does nothing.
            if (_currentState != InputState.ControllingClone)
            {
                return;
            }

            // A clone still materializing is destroyed outright; if its callback fires later, it
            // finds _pendingClone null and starts no recorder.
            CleanupPendingClone();

            // 1. ÈÇÑÂéüÂçÄÂüü‰∏≤Ê∏ÖË≥áÊñô
            if (TimeLoopZone.ActiveZone)
            {
                TimeLoopZone.ActiveZone.ResetZoneState();
            }

            // 2. Âæ©ÂéüÊôÇÈñìÊµÅÈÄü
            if (TimeFXManager.Instance) TimeFXManager.Instance.ReturnToNormal();

            // [Êñ∞Â¢û] ÂÅúÊ≠¢Á¨¨‰∫åË®àÊôÇÂô® TimeManager
            if (TimeManager.Instance)
            {
                TimeManager.Instance.StopTimer();
            }

            ReplayClip finalClip = null;

            // 2. ÂÅúÊ≠¢‰∏¶ÂèñÂæóÈåÑË£ΩÊ™îÊ°à
            if (_activeRecorder)
            {
                // The clip from StopRecording is the only source for the replay; if no recorder
                // exists yet, the clip stays null and no replay clone is made.
                finalClip = _activeRecorder.StopRecording();

                // „ÄêÊ†∏ÂøÉ‰øÆÊîπ„ÄëÈçµÈçµÁöÑÂêÑÁ®ÆÈÇèËºØÁâ©‰ª∂
                // 1. ÂëºÂè´ Dematerialize Êí≠ÊîæÊ∂àÂ§±Âãï‰ΩúÔºåÊí≠ÊîæÂÆåÁï¢ÂæåÊÖ£ÊÄßÈä∑ÊØÄ
                DematerializeAndDestroy(_activeRecorder.gameObject);
                _activeRecorder = null;
            }

            // 3. Ëß∏ÁôºÁÇ∫ÊôÇÂÖâÊåáÁ¥ãÁîüÊàê (Persistent)
            if (finalClip != null && _clonePrefab)
            {
                // The replay clone starts from the pose saved when possession began, not from
                // where the recorded clone ended.
                _activePlaybackClone = Instantiate(_clonePrefab, _cloneStartPosition, _cloneStartRotation);
                _activePlaybackClone.transform.localScale = _cloneStartScale;

                MaterializeController childMaterialize = _activePlaybackClone.GetComponent<MaterializeController>();
                if (childMaterialize)
                {
                    childMaterialize.SetInvisible(); // Make materials and shaders invisible
                    childMaterialize.Materialize(null);
                }
                // ClonePlayback is added at runtime, just as CloneRecorder is added to the same
                // prefab during possession.
                ClonePlayback playback = _activePlaybackClone.AddComponent<ClonePlayback>();
                playback.StartPlayback(finalClip);
            }
            // The state returns to Normal before UpdateCameraState, so the player camera is
            // chosen. _isWatching is cleared so a held watch button does not keep the clone view.
            _currentState = InputState.Normal;
            if (_playerMovement) _playerMovement.ForceStop();
            _isWatching = false;
            UpdateCameraState();

            // Cloning Event
            _playerSoundSource.CloningEvent(1);

            if (TutorialManager.Instance)
                TutorialManager.Instance.TriggerCloneTutorial();
        }

        // ÊäïÂΩ±Á∞°ÊòìÈö®Áé©ÂÆ∂ÊèÆÊÆÇ
        private void HandleHologramMovement()
        {
            // 1. ÁÆ°ÁêÜÊúùÂêë (Scale Flip)
            if (_currentInputVector.x != 0)
            {
                // Facing is shown by setting x scale to ±1, which also sets y and z to 1; zero
                // horizontal input keeps the last facing.
                _currentHologram.transform.localScale = new Vector3(
                    Mathf.Sign(_currentInputVector.x),
                    1,
                    1
                );
            }

            // 2. Ë®àÁÆóÁßªÂãïÈáè
            Vector3 moveStep = new Vector3(_currentInputVector.x, _currentInputVector.y, 0) * (_hologramMoveSpeed * Time.unscaledDeltaTime);
            
            // Predicted position check for collision
            // ÂÅµÊ∏¨ X Ëª∏ÁßªÂãïÊñπÂêëÁöÑÁâÜÂ£Å
            if (Mathf.Abs(moveStep.x) > 0.01f)
            {
                // Steps under 0.01 skip the wall check. At speed 5 and about 0.0167 s per frame,
                // full input gives a step near 0.083, which is checked. A hit within 0.5 ahead of
                // a point 0.1 above the pivot cancels only the horizontal part.
                float dirX = Mathf.Sign(moveStep.x);
                Vector2 sideCheckPos = _currentHologram.transform.position + (Vector3.up * 0.1f);
                RaycastHit2D hit = Physics2D.Raycast(sideCheckPos, Vector2.right * dirX, 0.5f, _groundLayer);

                if (hit.collider != null)
                {
                    moveStep.x = 0;
                }
            }

            // ÂÅµÊ∏¨ Y Ëª∏ÁßªÂãïÊñπÂêëÁöÑÊºÇÊµÆÊîØÊíêËàáÈãÅÈçµÊ≤âÈôç
            if (moveStep.y > 0.01f)
            {
                // An upward step is dropped when anything on the ground layer lies within 0.5
                // above a point 0.9 over the pivot.
                Vector2 ceilCheckPos = _currentHologram.transform.position + (Vector3.up * 0.9f);
                RaycastHit2D hit = Physics2D.Raycast(ceilCheckPos, Vector2.up, 0.5f, _groundLayer);

                if (hit.collider != null)
                {
                    moveStep.y = 0;
                }
            }
            else if (moveStep.y < -0.01f)
            {
                // A downward step is dropped when ground lies within 0.11 below a point 0.05 above
                // the pivot, which means within about 0.06 under the pivot.
                Vector2 floorCheckPos = _currentHologram.transform.position + (Vector3.up * 0.05f);
                RaycastHit2D hit = Physics2D.Raycast(floorCheckPos, Vector2.down, 0.11f, _groundLayer);

                if (hit.collider != null)
                {
                    moveStep.y = 0;
                }
            }

            // 3. Ë®àÁÆóÊúÄÁµÇÁõÆÊ®ô‰ΩçÁΩÆ
            Vector3 targetPos = _currentHologram.transform.position + moveStep;

            // 4. [Ë∑ùÈõ¢ÈôêÂà∂] Ê™¢Êü•ÁõÆÊ®ôËàáÁé©ÂÆ∂ÁöÑË∑ùÈõ¢
            Vector3 vectorToPlayer = targetPos - transform.position;

            // The clamp runs after the collision checks. Example with max distance 10: a target 12
            // units right of the player is pulled back to 10 units along the same direction.
            if (vectorToPlayer.magnitude > _hologramMaxDistance)
            {
                targetPos = transform.position + (vectorToPlayer.normalized * _hologramMaxDistance);
            }
            // 5. Êáâ‰ΩçÁΩÆ
            _currentHologram.transform.position = targetPos;
        }

        // ü™Ñ „ÄêÊé•ÊâãÂ∞çË©±ÈÇèËºØ„ÄëÈÄ≤ÂÖ•/Èõ¢ÈñãÂ∞çË©±ÁãÄÊÖã
        private void EnterDialogueState(GameObject npc)
        {
            // Á¥ÄÈåÑÈÄ≤ÂÖ•Â∞çË©±ÂâçÁöÑÁãÄÊÖãÔºàÂèØËÉΩÊòØ Normal, Hologram, ÊàñÈåÑË£ΩÊåá‰ª§‰∏≠Ôºâ
            _stateBeforeDialogue = _currentState;
            // Dialogue input replaces gameplay input. If the dialogue starts mid-possession, the
            // saved state is ControllingClone and it is restored on exit.
            _currentState = InputState.Dialogue;
            _playerMovement.SetInputVector(Vector2.zero);
            _input.EnableDialogueInput();
        }

        private void ExitDialogueState(GameObject npc)
        {
            // 1. ÈÇÑÂéü‰πãÂâçÁöÑÁãÄÊÖã
            _currentState = _stateBeforeDialogue;
            // Reset so that a second end event without a new start lands in Normal.
            _stateBeforeDialogue = InputState.Normal;

            _input.EnableGameplayInput();

            // If the timer is not running when a dialogue ends during a possession with a live
            // recorder, Update would otherwise end the possession on the next frame.
            if (_currentState == InputState.ControllingClone && _activeRecorder != null && TimeManager.Instance && !TimeManager.Instance.isRunning)
            {
                TimeManager.Instance.StartTimer();
            }
        }

        private void OnDialogueNext()
        {
            // Next and Submit both advance the dialogue, and all three dialogue handlers act only
            // in Dialogue state.
            if (_currentState == InputState.Dialogue) DialogueUIController.Instance.OnInputNext();
        }

        private void OnDialogueNavigate(Vector2 input)
        {
            if (_currentState == InputState.Dialogue)
            {
                // Navigation uses a 0.5 dead zone on the vertical axis; horizontal input is
                // ignored.
                if (input.y > 0.5f) DialogueUIController.Instance.OnInputUp();
                else if (input.y < -0.5f) DialogueUIController.Instance.OnInputDown();
            }
        }
        private void OnDialogueSubmit()
        {
            if (_currentState == InputState.Dialogue)
            {
                DialogueUIController.Instance.OnInputNext();
            }
        }

        // --- Êì∫ÂãïÊà∞Èò≤Ê≠¢ÁÄëÈ£ÑÊ∫¢Âá∫Êéõ‰ª∂Êã¶Êà™Âô® ---
        private void EnterSwingState()
        {
            // A clone still materializing is discarded when a swing starts.
            CleanupPendingClone();
            _currentState = InputState.Swinging;
        }

        private void ExitSwingState()
        {
            // Èõ¢ÈñãÔºöÊÅ¢Âæ©Ê≠£Â∏∏
            _currentState = InputState.Normal;

            if (_playerMovement)
            {
                // Reapplies the stick held during the swing, because OnMove did not forward it to
                // movement while swinging.
                _playerMovement.SetInputVector(_currentInputVector);
            }
        }

        // ü™Ñ „ÄêÂ§öÊîùÂΩ±Ê©üÈÅ∏ÂñÆ„ÄëÁõ£ËÅΩ‰∫ã‰ª∂
        private void OnCameraEvent(CinemachineCamera cam, GameObject agent)
        {
            // Reports are sorted by agent: this player's own object sets the player camera, any
            // current clone sets the clone camera, and other agents change nothing but still
            // trigger a refresh.
            if (agent == this.gameObject) _playerRoomCam = cam;
            else if (IsCloneAgent(agent)) _cloneRoomCam = cam;

            UpdateCameraState();
        }

        private bool IsCloneAgent(GameObject agent)
        {
            if (_activePlaybackClone && agent == _activePlaybackClone) return true;
            if (_activeRecorder && agent == _activeRecorder.gameObject) return true;
            if (_pendingClone && agent == _pendingClone) return true;
            return false;
        }

        private void UpdateCameraState()
        {
            // Demoting the previous camera first leaves at most one camera raised by this method
            // at priority 20.
            if (_currentHighPriorityCam != null)
            {
                _currentHighPriorityCam.Priority = 10;
                _currentHighPriorityCam.Follow = null;
            }

            CinemachineCamera targetCam = null;
            Transform targetFollow = null;

            // The clone view is used while possessing, or while watch is held and a replay clone
            // exists, and only when a clone camera is known; otherwise the player camera is used.
            if ((_currentState == InputState.ControllingClone || (_isWatching && _activePlaybackClone != null)) && _cloneRoomCam != null)
            {
                targetCam = _cloneRoomCam;
                // Follow prefers the recorder, then the pending clone during possession, then the
                // replay clone.
                if (_currentState == InputState.ControllingClone && _activeRecorder != null) targetFollow = _activeRecorder.transform;
                else if (_currentState == InputState.ControllingClone && _pendingClone != null) targetFollow = _pendingClone.transform;
                else if (_activePlaybackClone != null) targetFollow = _activePlaybackClone.transform;
            }
            else if (_playerRoomCam != null)
            {
                targetCam = _playerRoomCam;
                targetFollow = this.transform;
            }

            // If no camera has been reported yet, nothing is raised, and the previously raised
            // camera stays demoted at 10.
            if (targetCam != null)
            {
                if (targetFollow != null) targetCam.Follow = targetFollow;
                targetCam.Priority = 20;
                _currentHighPriorityCam = targetCam;

                _camera = targetCam;
            }
        }

        // ÂΩ±Â≠êÊåâÈçµÂäüËÉΩ
        private void OnWatchPressed()
        {
            // Watching only changes the camera, and it has an effect only while a replay clone
            // exists.
            _isWatching = true;
            UpdateCameraState();
        }

        private void OnWatchReleased()
        {
            _isWatching = false;
            UpdateCameraState();
        }

        private void OnCloneMaterializeComplete()
        {
            // Returns early if the pending clone was destroyed or cleared in the meantime, for
            // example by CleanupPendingClone.
            if (!_pendingClone) return;
            _activeRecorder = _pendingClone.AddComponent<CloneRecorder>();
            _pendingClone = null; // ÁßªËΩâÊâÄÊúâÊ¨äÁµ¶ recorder

            // The recording length falls back to 12 seconds when no TimeManager exists; otherwise
            // it uses the timer's MaxTime.
            float maxTimerDuration = 12f; // preserve 12s as default value to avoid breaking things
            if (TimeManager.Instance) maxTimerDuration = TimeManager.Instance.MaxTime;

            _activeRecorder.StartRecording(maxTimerDuration);

            // The timer is started only while still in ControllingClone; if a dialogue is running,
            // ExitDialogueState starts it afterwards.
            if (_currentState == InputState.ControllingClone)
            {
                if (TimeManager.Instance)
                {
                    TimeManager.Instance.StartTimer();
                }
            }
        }

        // ÂÆâÂÖ®Èä∑ÊØÄÂÇôÁî®Êú™ÊîæÈÄÅÈçµÈçµÁöÑ Helper
        private void CleanupPendingClone()
        {
            if (_pendingClone)
            {
                // Destroyed immediately, without the dematerialize effect used for the recorder
                // and replay clones.
                Destroy(_pendingClone);
                _pendingClone = null;
            }
        }

        /// <summary>
        /// Áµ±‰∏ÄËôïÁêÜÈçµÈçµÊí≠Êîæ Dematerialize ‰∏¶ÈÄÉÈÄ∏Ë®òÊÜ∂È´î (ÈáãÊîæË≥áÊ∫ê)ÁöÑ Helper
        /// </summary>
        private void DematerializeAndDestroy(GameObject obj)
        {
            // Destruction waits for the dematerialize callback when the object has a
            // MaterializeController; otherwise it happens immediately.
            if (!obj) return;
            MaterializeController mc = obj.GetComponent<MaterializeController>();
            if (mc) mc.Dematerialize(() => Destroy(obj));
            else Destroy(obj);
        }
    }
}
