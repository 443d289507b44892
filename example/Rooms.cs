/*
 * Builds one room at a time into the Engine scene. Load resets Engine and opens a load, then
 * creates the shared InputReader and the audio and camera event channels. It then adds the systems
 * every room needs, then the chosen room's layout, and closes the load. Those shared assets sit in
 * static fields, so every builder passes the same instances into serialized fields, and Input
 * stays public for Commands. Room builders compose small helpers such as Floor, Player, Door,
 * Plate, Signal and Zone, and wire puzzle events to door signals through listeners. Layouts assume
 * a floor whose top surface is at y 0.
 */
using System;
using System.Collections.Generic;
using DialogueSystem;
using FMODUnity;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using Zenravo.Audio;
using Zenravo.Camera;
using Zenravo.Cloning;
using Zenravo.Core;
using Zenravo.Core.Events;
using Zenravo.DialogueSystem;
using Zenravo.DialogueSystem.Effects;
using Zenravo.Effects;
using Zenravo.Environment;
using Zenravo.Items;
using Zenravo.Player;
using Zenravo.Puzzles;
using Zenravo.TimeLoop;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// Builds each room's scene in code, as the editor's scene would hold it, then activates it.
    /// </summary>
    public static class Rooms
    {
        /// <summary>
        /// Program checks its argument against these names, and each one needs a matching case in
        /// Load's switch.
        /// </summary>
        public static readonly string[] Names = { "start", "buttons", "music", "cables", "clone", "chain", "story", "ending" };

        /// <summary>
        /// Recreated on every Load. The player's input handler and the finale sequence both receive
        /// this instance, and Commands sends typed input to it.
        /// </summary>
        public static InputReader Input { get; private set; }

        private static AudioEventChannel _audio;
        private static CameraEventChannel _cameras;
        /// <summary>
        /// Cue prefab shared by the doors of a load; Door builds it on demand.
        /// </summary>
        private static GameObject _cuePrefab;

        public static void Load(string room)
        {
            // Reset runs before anything is built. The channels are created before Common because
            // Common's components already take _audio.
            Engine.Reset();
            Engine.BeginLoad();
            Input = Asset<InputReader>();
            _audio = Asset<AudioEventChannel>();
            _cameras = Asset<CameraEventChannel>();
            Common();
            switch (room)
            {
                case "start": Start(); break;
                case "buttons": Buttons(); break;
                case "music": Music(); break;
                case "cables": Cables(); break;
                case "clone": Clone(); break;
                case "chain": Chain(); break;
                case "story": Story(); break;
                case "ending": Ending(); break;
                // A name not listed throws here; Program filters its argument against Names first.
                default: throw new ArgumentException("unknown room " + room);
            }
            // The load closes only after every object and listener of the room is in place.
            Engine.EndLoad();
        }

        // ---- what every scene holds ----

        private static void Common()
        {
            // Systems gathers the global managers on one object, and AudioPlayer gets the shared
            // channel and two sound configs.
            var systems = Obj("Systems", 0f, 0f);
            Add<ReferenceManager>(systems);
            Add<AudioPlayer>(systems, "_audioChannel", _audio, "_powerRestoredSound", Sound("event:/SFX/PowerRestored"), "_endingStartedSound", Sound("event:/Music/Ending"));

            var canvas = Obj("Canvas", 0f, 0f);
            canvas.AddComponent<RectTransform>();
            var timer = Obj("Timer", 0f, 0f, canvas.transform);
            timer.SetActive(false);
            // TimeManager goes on Systems with the inactive timer panel, a startingSeconds of 5
            // and the timer's text.
            Add<TimeManager>(systems, "_timer", timer, "startingSeconds", 5, "timerText", Text("TimerText", timer.transform));
            var stopFx = Obj("TimeStopFX", 0f, 0f, canvas.transform);
            var recordFx = Obj("RecordingFX", 0f, 0f, canvas.transform);
            // Both effect overlays start inactive before TimeFXManager receives them.
            stopFx.SetActive(false);
            recordFx.SetActive(false);
            Add<TimeFXManager>(systems, "_timeStopEffect", stopFx, "_recordingEffect", recordFx);
            // The clone tutorial text starts inactive and is handed to TutorialManager.
            var tutorial = Text("CloneTutorial", canvas.transform, "Your echo repeats what you did while time was frozen.").gameObject;
            tutorial.SetActive(false);
            Add<TutorialManager>(systems, "_cloneTutorial", tutorial);

            var notePanel = Obj("NotePanel", 0f, 0f, canvas.transform);
            var photo = Obj("NotePhoto", 0f, 0f, notePanel.transform);
            photo.SetActive(false);
            // The photo and the note panel both start inactive. UIManager gets the photo's Image,
            // the note text, the item text and the note-open sound.
            notePanel.SetActive(false);
            Add<UIManager>(systems, "_collectedItemText", Text("ItemText", canvas.transform), "_noteUIPanel", notePanel,
                "_noteContentText", Text("NoteText", notePanel.transform), "_noteContentPhoto", photo.AddComponent<Image>(),
                "_audioChannel", _audio, "_noteOpenAudio", Sound("event:/UI/NoteOpen"));

            // The choice template is made a prefab before its text and ChoiceOptionUI are added.
            // DialogueUIController then receives that component as choicePrefab.
            var choicePrefab = Engine.MakePrefab(Obj("Choice", 0f, 0f));
            var choiceText = choicePrefab.AddComponent<TextMeshProUGUI>();
            Add<DialogueSystem.ChoiceOptionUI>(choicePrefab, "textMesh", choiceText);
            var dialogue = Obj("Dialogue", 0f, 0f, canvas.transform);
            var panel = Obj("DialoguePanel", 0f, 0f, dialogue.transform);
            // The dialogue panel holds the speaker, line, portrait, a choices container and two
            // hint texts. DialogueRunner on the same object gets the controller.
            var ui = Add<DialogueUIController>(dialogue, "dialoguePanel", panel, "speakerNameText", Text("Speaker", panel.transform),
                "dialogueText", Text("Line", panel.transform), "portraitImage", Obj("Portrait", 0f, 0f, panel.transform).AddComponent<Image>(),
                "choicesContainer", Obj("Choices", 0f, 0f, panel.transform).transform, "choicePrefab", choicePrefab.GetComponent<DialogueSystem.ChoiceOptionUI>(),
                "selectTutorialText", Text("SelectHint", panel.transform, "Up/Down to choose").gameObject,
                "skipTutorialText", Text("SkipHint", panel.transform, "Next to skip").gameObject);
            Add<DialogueRunner>(dialogue, "uiController", ui);

            // The spawner's LineRenderer is added before the CloneSpawner component itself.
            var spawner = Obj("CloneSpawner", 0f, 0f);
            spawner.AddComponent<LineRenderer>();
            spawner.AddComponent<CloneSpawner>();

            // A plain Camera tagged MainCamera; CameraZone adds CinemachineCamera components on
            // separate objects.
            var camera = Obj("Main Camera", 0f, 0f, null, null, "MainCamera");
            camera.AddComponent<UnityEngine.Camera>();
        }

        private static GameObject Player(float x, float y)
        {
            var config = Asset<AgentMovementConfigSO>();
            // Player and clone share this mask as _groundLayer. It covers the Ground,
            // MovingPlatform and Pushable layers, so the lift and the crates are included.
            int ground = Mask("Ground", "MovingPlatform", "Pushable");

            // Both prefabs go to PlayerInputHandler. The hologram is a half-transparent cyan
            // sprite, and the clone is a full agent in the same cyan at full alpha.
            var hologram = Engine.MakePrefab(Obj("Hologram", 0f, 0f));
            Sprite(hologram, new Color(0.4f, 0.9f, 1f, 0.5f));

            var clone = Engine.MakePrefab(Obj("Clone", 0f, 0f, null, "Clone", "Clone"));
            Agent(clone, new Color(0.4f, 0.9f, 1f));
            Add<CloneMovement>(clone, "_movementData", config, "_groundLayer", ground);
            // The clone's interaction uses the same grab point offset (0.5, 0.6) and masks as the
            // player's, and it also sets _canPushObjects to true.
            Add<CloneInteraction>(clone, "_grabPoint", Obj("GrabPoint", 0.5f, 0.6f, clone.transform).transform, "_pushableLayer", Mask("Pushable"),
                "_groundLayer", ground, "_interactableLayer", Mask("Interactable"), "_canPushObjects", true);
            Add<MaterializeController>(clone, "_duration", 0.3f);

            var player = Obj("Player", x, y, null, "Player", "Player");
            // Agent returns the Animator on the Visual child. The animation event dispatcher goes
            // on that same child, and PlayerMovement receives the animator.
            var animator = Agent(player, Color.white);
            animator.gameObject.AddComponent<AgentAnimationEventDispatcher>();
            var movement = Add<PlayerMovement>(player, "_movementData", config, "_groundLayer", ground, "_animator", animator);
            var interaction = Add<PlayerInteraction>(player, "_grabPoint", Obj("GrabPoint", 0.5f, 0.6f, player.transform).transform,
                "_pushableLayer", Mask("Pushable"), "_groundLayer", ground, "_interactableLayer", Mask("Interactable"));
            // The hand point sits 1.2 units above the feet. AgentChainSwing gets it together with
            // the Chain mask and the chain sound.
            var swing = Add<AgentChainSwing>(player, "_grabPoint", Obj("Hand", 0f, 1.2f, player.transform).transform, "_chainLayer", Mask("Chain"),
                "_audioChannel", _audio, "_chainAudioConfig", Sound("event:/SFX/Chain"));
            Add<AgentSoundSource>(player, "_audioChannel", _audio, "_config", Asset<AgentAudioConfigSO>("footsteps", Sound("event:/SFX/Footstep"),
                "jump", Sound("event:/SFX/Jump"), "land", Sound("event:/SFX/Land"), "dialogue", Sound("event:/UI/Dialogue"), "cloneAbility", Sound("event:/SFX/Clone")));
            // PlayerInputHandler receives the shared InputReader, the movement, interaction and
            // swing components, both prefabs, the ground mask and the camera channel.
            Add<PlayerInputHandler>(player, "_input", Input, "_playerMovement", movement, "_playerInteraction", interaction, "_chainSwing", swing,
                "_cloneHologramPrefab", hologram, "_clonePrefab", clone, "_groundLayer", ground, "_cameraChannel", _cameras);
            return player;
        }

        /// <summary>Body, capsule, joint and the sprite child of the player or a clone; pivot at the feet.</summary>
        private static Animator Agent(GameObject go, Color color)
        {
            // The capsule is 1.8 tall with an offset of 0.9, so it spans y 0 to 1.8 from the
            // object's origin. Player(0, 0) therefore stands exactly on a floor whose top is y 0.
            Body(go, RigidbodyType2D.Dynamic);
            var capsule = go.AddComponent<CapsuleCollider2D>();
            capsule.size = new Vector2(0.8f, 1.8f);
            capsule.offset = new Vector2(0f, 0.9f);
            capsule.sharedMaterial = new PhysicsMaterial2D { name = "NoFriction", friction = 0f };
            // A FixedJoint2D is added to each agent; no connected body is set on it here.
            go.AddComponent<FixedJoint2D>();
            var visual = Obj("Visual", 0f, 0f, go.transform);
            Sprite(visual, color);
            return visual.AddComponent<Animator>();
        }

        private static void Floor(float left, float right)
        {
            // Traced for Floor(-6, 14): the ground is centred at x 4, 20 wide, and spans y -1 to
            // 0. The walls are 1 wide at x -6.5 and 14.5, spanning y -1 to 9, flush with the
            // ground's ends.
            Solid("Ground", (left + right) / 2f, -0.5f, right - left, 1f);
            Solid("WallLeft", left - 0.5f, 4f, 1f, 10f);
            Solid("WallRight", right + 0.5f, 4f, 1f, 10f);
        }

        private static void CameraZone(string name, float x, float width)
        {
            // The zone sits at y 4 and its trigger is 10 tall, so it covers y -1 to 9 and x ±
            // width/2. StartZone at 5.5 with width 17 covers -3 to 14, which meets WestZone's -6
            // to -3.
            var zone = Obj(name, x, 4f, null, null, "CameraZone");
            var cam = Obj(name + "Cam", 0f, 0f, zone.transform).AddComponent<CinemachineCamera>();
            // Every camera built in this class starts at priority 10, the story finale camera
            // included.
            cam.Priority = 10;
            Add<CameraZone>(zone, "_camera", cam);
            var trigger = Obj(name + "Trigger", 0f, 0f, zone.transform, null, "CameraTrigger");
            Box(trigger, width, 10f, true);
            // The trigger is given the CameraZone added just above, so that Add must come first.
            Add<CameraTrigger>(trigger, "_cameraChannel", _cameras, "_cameraZone", zone.GetComponent<CameraZone>());
        }

        private static DoorController Door(string name, float x, Transform parent = null)
        {
            // The cue prefab is built once and reused by later doors. A new one is made only when
            // the cached object reads as null or no longer has a DoorVisualCue.
            if (_cuePrefab == null || _cuePrefab.GetComponent<DoorVisualCue>() == null)
            {
                _cuePrefab = Engine.MakePrefab(Obj("Cue", 0f, 0f));
                var cueBase = Obj("CueBase", 0f, 0f, _cuePrefab.transform);
                Add<DoorVisualCue>(_cuePrefab, "_onColor", Color.green, "_baseSpriteRenderer", Sprite(cueBase, Color.white));
            }
            // Doors are 1 wide and 4 tall, centred at y 2, so they fill y 0 to 4. The move offset
            // of 4 equals that height, and a kinematic body sits under the collider.
            var door = Solid(name, x, 2f, 1f, 4f, parent);
            Body(door, RigidbodyType2D.Kinematic);
            return Add<DoorController>(door, "_moveOffset", new Vector3(0f, 4f, 0f), "_cuePrefab", _cuePrefab, "_audioChannel", _audio,
                "_doorOpenAudio", Sound("event:/SFX/DoorOpen"));
        }

        private static SignalReceiver Signal(string name, Action onActivate, Action onDeactivate)
        {
            // Receivers sit at the origin with no collider. The actions are wrapped in lambdas
            // because UnityEvent listeners need a UnityAction, not an Action.
            var receiver = Add<SignalReceiver>(Obj(name, 0f, 0f));
            receiver.OnActivate.AddListener(() => onActivate());
            receiver.OnDeactivate.AddListener(() => onDeactivate());
            return receiver;
        }

        private static PressurePlate Plate(string name, float x, float y, PressurePlate.FilterType filter, SignalReceiver target, Transform parent = null)
        {
            // Plates are thin 1.2 by 0.2 triggers, so one at y 0.1 lies on a floor whose top is y
            // 0.
            var plate = Obj(name, x, y, parent);
            Box(plate, 1.2f, 0.2f, true);
            Sprite(plate, Color.yellow);
            return Add<PressurePlate>(plate, "_filterType", filter, "_target", target, "_audioChannel", _audio, "_plateSound", Sound("event:/SFX/Plate"));
        }

        /// <summary>
        /// Conditions and effects start as empty lists, not null, and choices is empty when none
        /// are passed.
        /// </summary>
        private static DialogueLine Line(string speaker, string text, params DialogueChoice[] choices) =>
            new DialogueLine { speakerName = speaker, text = text, conditions = List<DialogueCondition>(), effects = List<DialogueEffect>(), choices = List(choices) };

        private static DialogueSequence Talk(params DialogueLine[] lines) => Asset<DialogueSequence>("lines", List(lines));

        /// <summary>
        /// Passes when the named item is in the inventory, compared Equal to 1.
        /// </summary>
        private static DialogueCondition Carries(string item) =>
            new DialogueCondition { type = ConditionType.HasItemInInventory, comparison = ComparisonType.Equal, flagName = item, value = 1 };

        private static DialogueTrigger Zone(string name, float x, DialogueSequence talk, bool onEnter, Transform parent = null)
        {
            // On-enter zones are plain objects at y 1 with a 1 by 2 trigger covering y 0 to 2.
            // Interact zones use Interactable at y 0.5 with its 0.8 trigger, and _type is 1 for
            // on-enter and 0 for interact.
            var zone = onEnter ? Obj(name, x, 1f, parent) : Interactable(name, x, 0.5f, parent, Color.magenta);
            if (onEnter) Box(zone, 1f, 2f, true);
            var trigger = zone.AddComponent<DialogueTrigger>();
            // These fields go through Engine.Set directly because the component was added with
            // AddComponent instead of Add.
            Engine.Set(trigger, "_sequence", talk);
            Engine.Set(trigger, "_type", onEnter ? 1 : 0);
            return trigger;
        }

        // ---- rooms ----

        /// <summary>Push the crate onto the plate to open the door; the lift rises while someone stands on it.</summary>
        private static void Start()
        {
            Floor(-6f, 14f);
            Player(0f, 0f);
            CameraZone("WestZone", -4.5f, 3f);
            CameraZone("StartZone", 5.5f, 17f);
            // The crate has a mass of 20 and is on the Pushable layer and tag. It starts at x 3,
            // between the player at 0 and the plate at 6, and the door stands at 9.
            var crate = Obj("Crate", 3f, 0.5f, null, "Pushable", "Pushable");
            Box(crate, 1f, 1f);
            Sprite(crate, new Color(0.6f, 0.4f, 0.2f));
            Body(crate, RigidbodyType2D.Dynamic, 20f);
            Add<DraggableBoxSoundSource>(crate, "_loopAudio", Sound("event:/SFX/BoxDrag"), "_audioChannel", _audio, "_slamAudio", Sound("event:/SFX/BoxSlam"), "_slamLayers", Mask("Ground"));
            var door = Door("Door", 9f);
            // Entering and leaving the plate map to AddSignal and RemoveSignal on the door through
            // the receiver.
            Plate("Plate", 6f, 0.1f, PressurePlate.FilterType.Everything, Signal("PlateSignal", door.AddSignal, door.RemoveSignal));

            // The lift is centred at y -0.25 and 0.5 tall, so its top is at y 0, flush with the
            // floor.
            var lift = Solid("Lift", 13f, -0.25f, 2f, 0.5f, null, "MovingPlatform");
            Body(lift, RigidbodyType2D.Kinematic);
            var platform = Add<PlatformController>(lift, "_moveOffset", new Vector3(0f, 3f, 0f), "_moveSpeed", 2f);
            Add<MovingPlatformSoundSource>(lift, "_loopAudio", Sound("event:/SFX/Lift"));
            // LiftPlate is a child of the lift at local y 0.35, which puts it at world y 0.1 on
            // the lift's top, so it moves with the lift.
            Plate("LiftPlate", 0f, 0.35f, PressurePlate.FilterType.AgentsOnly, Signal("LiftSignal", platform.AddSignal, platform.RemoveSignal), lift.transform);
        }

        /// <summary>Press B, A, C within the reset time; dots track progress and the door opens.</summary>
        private static void Buttons()
        {
            Floor(-6f, 14f);
            Player(0f, 0f);
            var door = Door("Door", 10f);
            // The buttons are children of Sequence at x 4, so they sit at world x 2, 4 and 6.
            var root = Obj("Sequence", 4f, 0f);
            var buttons = new List<PuzzleButton>();
            foreach (var (name, x) in new[] { ("ButtonA", -2f), ("ButtonB", 0f), ("ButtonC", 2f) })
            {
                var button = Interactable(name, x, 0.5f, root.transform, Color.white);
                var cap = Obj(name + "Cap", 0f, 0.3f, button.transform);
                buttons.Add(Add<PuzzleButton>(button, "_visuals", Sprite(cap, Color.white), "_audioChannel", _audio, "_buttonSound", Sound("event:/SFX/Button")));
            }
            // The order list picks B, A, C out of the creation order A, B, C. Solving adds a door
            // signal, and the deactivate path calls ResetSignals on the door.
            var manager = Add<ButtonSequenceManager>(root, "_correctOrder", List(buttons[1], buttons[0], buttons[2]), "_resetTime", 2f,
                "_targetOutput", Signal("SequenceSignal", door.AddSignal, door.ResetSignals));
            var dots = Obj("Dots", 4f, 3f);
            var dotList = new List<SpriteRenderer>();
            // Four dots stack in a column at world y 3, 2.5, 2 and 1.5.
            for (int i = 0; i < 4; i++) dotList.Add(Sprite(Obj("Dot" + i, 0f, -0.5f * i, dots.transform), Color.white));
            var feedback = Add<SequencePuzzleFeedback>(dots, "_manager", manager, "_dots", dotList);
            // SequencePuzzleFeedback gets the manager as a field, and its handlers are also added
            // here as listeners on the manager's events.
            manager.OnProgressMade.AddListener(feedback.OnProgress);
            manager.OnPuzzleReset.AddListener(feedback.OnReset);
            manager.OnPuzzleSolved.AddListener(feedback.OnSolved);
        }

        /// <summary>Step on red, blue, then the drum; the melody button plays the hint.</summary>
        private static void Music()
        {
            Floor(-6f, 14f);
            Player(0f, 0f);
            var root = Obj("Melody", 0f, 0f);
            var door = Door("Door", 10f, root.transform);
            // Colours are indexed by selection index: 0 is red, 1 is yellow and 2 is blue.
            var colors = List(Color.red, Color.yellow, Color.blue, Color.green, Color.cyan, Color.magenta, Color.white, Color.gray);
            // Only two bells are built: index 0 (red, x 2) and index 2 (blue, x 4). The drum at x
            // 6 plays note 1.
            foreach (var (name, x, index) in new[] { ("BellRed", 2f, 0), ("BellBlue", 4f, 2) })
            {
                var pad = Obj(name, x, 0.15f, root.transform);
                Box(pad, 1f, 0.3f, true);
                var bell = Obj(name + "Bell", 0f, 2f, pad.transform);
                Add<BellPlatform>(pad, "_selectionIndex", index, "_baseRenderer", Sprite(pad, Color.white), "_noteColors", colors,
                    "_bells", List(new BellPlatform.BellSetup { name = "bell", bellTransform = bell.transform }),
                    "_audioChannel", _audio, "_bellSound", Sound("event:/SFX/Bell"));
            }
            var drum = Obj("Drum", 6f, 0.15f, root.transform);
            Box(drum, 1f, 0.3f, true);
            Sprite(drum, Color.white);
            // The theme's single asset is for note 1 with a yellow tint, matching colors[1] and
            // the drum's _note and _noteIndex.
            var theme = Asset<DrumTheme>("Assets", List(new DrumTheme.DrumAsset { Note = 1, NormalSprite = new Sprite("drum"), PressedSprite = new Sprite("drum-pressed"), Tint = Color.yellow }));
            var drumHit = Add<DrumController>(drum, "_note", 1, "_theme", theme, "_audioEventChannel", _audio, "_hitSoundConfig", Sound("event:/SFX/Drum"), "_noteIndex", 1);
            Interactable("MelodyButton", -2f, 0.5f, root.transform, Color.cyan).AddComponent<MelodyPlaybackButton>();
            // The correct sequence 0, 2, 1 means the red bell, then the blue bell, then the drum.
            var manager = Add<MusicSequenceManager>(root, "_audioChannel", _audio, "_melodyAudioConfig", Sound("event:/Music/MelodyHint"), "_melodyIndex", 1,
                "_correctSequence", List(0, 2, 1), "_resetTime", 3f);
            // Each progress step adds one door signal. A reset clears all door signals and resets
            // the drum.
            manager.OnProgressMade.AddListener(_ => door.AddSignal());
            manager.OnPuzzleReset.AddListener(door.ResetSignals);
            manager.OnPuzzleReset.AddListener(drumHit.ResetDrum);
        }

        /// <summary>Carry both cable ends into the sockets before the grace period runs out.</summary>
        private static void Cables()
        {
            Floor(-6f, 14f);
            Player(0f, 0f);
            // The room trigger is 20 by 10 at (4, 4), so it covers x -6 to 14 and y -1 to 9, the
            // whole floor.
            var room = Obj("CableRoom", 4f, 4f);
            Box(room, 20f, 10f, true);
            var sparks = Engine.MakePrefab(Obj("Sparks", 0f, 0f));
            sparks.AddComponent<ParticleSystem>();
            var cables = new List<CableVerlet>();
            foreach (var (name, x) in new[] { ("CableA", 4f), ("CableB", 6f) })
            {
                // Each cable hangs from an anchor at y 4. Sixteen segments of 0.25 give a length
                // of 4, equal to the anchor's height above the floor.
                var anchor = Obj(name + "Anchor", x, 4f);
                var cable = Obj(name, x, 0.8f, null, "Cable");
                cable.AddComponent<LineRenderer>();
                Body(cable, RigidbodyType2D.Dynamic);
                var handle = cable.AddComponent<CircleCollider2D>();
                handle.radius = 0.1f;
                handle.isTrigger = true;
                var ends = Obj(name + "Ends", 0f, 0f, cable.transform);
                var strands = new List<LineRenderer>();
                // The three strand renderers go under the Ends child. CableVerlet receives that
                // child as _cableEndsContainer, and CableSplitEnd receives the renderers.
                for (int i = 0; i < 3; i++) strands.Add(Obj("Strand" + i, 0f, 0f, ends.transform).AddComponent<LineRenderer>());
                // _zapSound is passed as a raw EventReference, not wrapped in an AudioConfigSO
                // like the other sounds.
                cables.Add(Add<CableVerlet>(cable, "_id", name, "_numberOfCableSegments", 16, "_cableSegmentLength", 0.25f, "_anchorTransform", anchor.transform,
                    "_collisionMask", Mask("Ground"), "_cableEndsContainer", ends, "_zapSound", EventReference.Find("event:/SFX/CableZap")));
                // cables[cables.Count - 1] is the cable added just above in this pass of the loop.
                Add<CableSplitEnd>(ends, "_mainCable", cables[cables.Count - 1], "_strandRenderers", strands.ToArray(), "_sparkPrefab", sparks.GetComponent<ParticleSystem>());
            }
            var sockets = new List<CableSocket>();
            foreach (var (name, x) in new[] { ("Socket1", 6.5f), ("Socket2", 8.5f) })
            {
                var socket = Obj(name, x, 0.4f);
                Box(socket, 0.6f, 0.6f, true);
                Body(socket, RigidbodyType2D.Static);
                // Socket sprites start disabled, and each socket has a static body under its
                // trigger.
                Sprite(socket, Color.green).enabled = false;
                sockets.Add(Add<CableSocket>(socket, "_audioChannel", _audio, "_insertSound", Sound("event:/SFX/CableInsert")));
            }
            var generator = Obj("Generator", 8f, 2.5f);
            Sprite(generator, Color.gray);
            var smoke = Obj("Smoke", 0f, 0.5f, generator.transform).AddComponent<ParticleSystem>();
            Add<GeneratorAnimator>(generator, "smokeParticles", smoke);
            // The manager gets the cable list and both sockets by position: sockets[0] at x 6.5
            // and sockets[1] at x 8.5.
            Add<CablePuzzleManager>(room, "RoomCables", cables, "_generator", generator.GetComponent<GeneratorAnimator>(), "_socket1", sockets[0], "_socket2", sockets[1],
                "_audioChannel", _audio, "_generatorWorkingAudioConfig", Sound("event:/SFX/GeneratorLoop"),
                "_generatorSolvedCutSceneAudioConfig", Sound("event:/SFX/GeneratorSolved"), "_generatorFailAudioConfig", Sound("event:/SFX/GeneratorFail"));
        }

        /// <summary>The door stays open only while something stands on its plate: the replayed clone must hold it.</summary>
        private static void Clone()
        {
            Floor(-6f, 16f);
            Player(0f, 0f);
            CameraZone("LoopCamera", 5f, 22f);
            // LoopZone's 22 by 10 trigger is offset (5, 4) from an object at the origin. It covers
            // x -6 to 16 and y -1 to 9, the same span as Floor(-6, 16) and LoopCamera.
            var zone = Obj("LoopZone", 0f, 0f, null, null, "BoxPuzzle");
            Box(zone, 22f, 10f, true).offset = new Vector2(5f, 4f);
            zone.AddComponent<TimeLoopZone>();
            // Both crates are children of the loop zone, and each gets a ResettableObject and a
            // MaterializeController.
            var crate = Obj("Crate", -3f, 0.5f, zone.transform, "Pushable", "Pushable");
            Box(crate, 1f, 1f);
            Sprite(crate, new Color(0.6f, 0.4f, 0.2f));
            Body(crate, RigidbodyType2D.Dynamic, 20f);
            crate.AddComponent<ResettableObject>();
            Add<MaterializeController>(crate, "_duration", 0.2f);
            // StackBox starts at y 2.5, above the crate at 0.5 whose top is at y 1, so it drops
            // onto the crate.
            var stack = Obj("StackBox", -3f, 2.5f, zone.transform, "Pushable", "Pushable");
            Box(stack, 1f, 1f);
            Sprite(stack, new Color(0.7f, 0.5f, 0.3f));
            Body(stack, RigidbodyType2D.Dynamic, 5f);
            stack.AddComponent<ResettableObject>();
            Add<MaterializeController>(stack, "_duration", 0.2f);
            // The sensor is a 0.1-thick trigger centred 0.55 below the stack box, spanning 0.6 to
            // 0.5 below it, just under the box's bottom edge.
            var sensor = Obj("Sensor", 0f, -0.55f, stack.transform);
            Box(sensor, 0.8f, 0.1f, true);
            // The reset point is a separate root object at the stack's start position, so it does
            // not move with the box.
            Add<StackableBoxSensor>(sensor, "_resetPositionTransform", Obj("StackReset", -3f, 2.5f).transform);
            // PushZone's 4 by 2 trigger covers x -5 to -1 and y 0 to 2, around both crates' start,
            // with PhysicsOnly replay.
            var replay = Obj("PushZone", -3f, 1f, null, null, "BoxPuzzle");
            Box(replay, 4f, 2f, true);
            Add<ReplayZone>(replay, "ZoneMode", ReplayMode.PhysicsOnly);
            var door = Door("Door", 11f);
            // The plate at x 7 sends its signal to the door at x 11.
            Plate("HoldPlate", 7f, 0.1f, PressurePlate.FilterType.AgentsOnly, Signal("HoldSignal", door.AddSignal, door.RemoveSignal));
        }

        /// <summary>Jump into the chain, swing, climb and jump off.</summary>
        private static void Chain()
        {
            Floor(-6f, 14f);
            Player(0f, 0f);
            var chain = Obj("Chain", 4f, 6.5f);
            // Six links hang 0.6 apart, from y 6.5 down to 3.5. Each is a kinematic trigger on the
            // Chain layer, the layer in the player's swing mask.
            for (int i = 0; i < 6; i++)
            {
                var link = Obj("Link" + i, 0f, -0.6f * i, chain.transform, "Chain");
                Body(link, RigidbodyType2D.Kinematic);
                link.AddComponent<CircleCollider2D>().isTrigger = true;
                Sprite(link, Color.gray);
                link.AddComponent<ChainLink>();
            }
            // ChainManager is added only after all six links exist as children.
            chain.AddComponent<ChainManager>();
        }

        /// <summary>Notes, items, a talking radio, the completion lever and a clock.</summary>
        private static void Story()
        {
            Floor(-6f, 20f);
            CameraZone("StoryZone", 7f, 26f);
            Player(0f, 0f);
            var exitDoor = Door("ExitDoor", 18f);
            // Two required puzzles match the two switches below. The story texts and dialogues are
            // arrays assigned as fields.
            var gameManager = Add<GameManager>(Obj("Progress", 0f, 0f), "_requiredPuzzles", 2, "_finalDoor", exitDoor,
                "_storyProgressTexts", new[] { "The lab was quiet when I woke.", "The generator hums again.", "The door to the core is open." },
                "_storyDialogues", new[] { Talk(Line("Me", "I should find out what happened here.")) });
            SubPuzzleSwitch("SwitchA", -2f, gameManager, exitDoor);
            SubPuzzleSwitch("SwitchB", -4f, gameManager, exitDoor);

            // The readable notes sit at x 2, 4 and 6, and the collectible items at 8 and 10.
            var note = Interactable("Note", 2f, 0.5f, null, Color.white);
            Add<NoteItem>(note, "noteContent", "Day 3: the clock runs fast.", "_idleSprite", new Sprite("note"), "_activeSprite", new Sprite("note-lit"),
                "_dialogueOnClose", Talk(Line("Me", "Fast? Faster than what?")));
            Add<PhotoNoteItem>(Interactable("Photo", 4f, 0.5f, null, Color.white), "noteContent", "On the back: we were happy here.",
                "image", new Sprite("photo"), "_idleSprite", new Sprite("photo"), "_activeSprite", new Sprite("photo-lit"));
            Add<ProgressiveStoryNote>(Interactable("StoryNote", 6f, 0.5f, null, Color.white), "_idleSprite", new Sprite("page"), "_activeSprite", new Sprite("page-lit"));
            Add<CollectibleItem>(Interactable("Key", 8f, 0.5f, null, Color.yellow), "itemName", "Brass Key");
            Add<CollectibleItem>(Interactable("Coin", 10f, 0.5f, null, Color.yellow), "itemName", "Old Coin");

            // The radio's line indexes are 0 static, 1 the key line (shown only with the Brass
            // Key), 2 the choice line and 3 static again. Show the key jumps to 1 and Leave it to
            // 3, while Take the radio uses -1 and carries a PickupItemEffect.
            var radio = Zone("Radio", 12f, Talk(
                Line("Radio", "...static... is someone there?"),
                Set(Line("Radio", "That key... it opens the lab."), "conditions", List(Carries("Brass Key"))),
                Line("Radio", "Take me with you?",
                    new DialogueChoice { text = "Take the radio", choiceID = "take_radio", conditions = List<DialogueCondition>(), effects = List<DialogueEffect>(Asset<PickupItemEffect>()), jumpToLineIndex = -1 },
                    new DialogueChoice { text = "Show the key", choiceID = "show_key", conditions = List(Carries("Brass Key")), effects = List<DialogueEffect>(), jumpToLineIndex = 1 },
                    new DialogueChoice { text = "Leave it", choiceID = "leave", conditions = List<DialogueCondition>(), effects = List<DialogueEffect>(), jumpToLineIndex = 3 }),
                Line("Radio", "...static...")), false);
            // The radio object is also a CollectibleItem named Radio, and _playOnce is set to
            // false after the trigger is built.
            Add<CollectibleItem>(radio.gameObject, "itemName", "Radio");
            Set(radio, "_playOnce", false);

            var leverNote = Interactable("LeverNote", 15f, 0.5f, null, Color.white);
            Add<NoteItem>(leverNote, "noteContent", "The core is open. Do not let it loop again.");
            // The lever note starts inactive and is handed to CompletionLever as _noteItem.
            leverNote.SetActive(false);
            var finaleCam = Obj("FinaleCam", 16f, 4f).AddComponent<CinemachineCamera>();
            finaleCam.Priority = 10;
            // The camera shot uses the finale camera and ends by calling exitDoor.SetSolved. The
            // UnityEvents are created here because listeners are added right after.
            var cameraShot = new RoomCompletionSequence.CutsceneShot { camera = finaleCam, duration = 1f, preEventDelay = 0.5f, postEventDelay = 0.5f,
                onShotStart = new UnityEngine.Events.UnityEvent(), onShotEnd = new UnityEngine.Events.UnityEvent() };
            // The logic shot has no camera; when it ends it logs and raises power restored on the
            // audio channel.
            var logicShot = new RoomCompletionSequence.CutsceneShot { duration = 0.5f, onShotStart = new UnityEngine.Events.UnityEvent(), onShotEnd = new UnityEngine.Events.UnityEvent() };
            cameraShot.onShotStart.AddListener(() => Debug.Log("Cutscene: the camera pans to the exit"));
            cameraShot.onShotEnd.AddListener(exitDoor.SetSolved);
            logicShot.onShotEnd.AddListener(() => Debug.Log("Cutscene: the lights come back"));
            logicShot.onShotEnd.AddListener(_audio.PowerRestoredRaise);
            var sequence = Add<RoomCompletionSequence>(Obj("Finale", 16f, 0f), "_dialogue", Talk(Line("Me", "The way is open.")), "_inputReader", Input,
                "_shots", List(cameraShot, logicShot));
            var lever = Interactable("Lever", 14f, 0.5f, null, Color.red);
            Add<CompletionLever>(lever, "_targetSequence", sequence, "_handleTransform", Obj("Handle", 0f, 0.5f, lever.transform).transform, "_noteItem", leverNote.GetComponent<NoteItem>(),
                "_audioChannel", _audio, "_leverSound", Sound("event:/SFX/Lever"));

            // The clock runs with a timeSpeed of 60 and starts at hour 3, with its three hands as
            // child transforms.
            var clock = Obj("Clock", 0f, 5f);
            Sprite(clock, Color.white);
            Add<FastClock>(clock, "secondHand", Obj("SecondHand", 0f, 0f, clock.transform).transform, "minuteHand", Obj("MinuteHand", 0f, 0f, clock.transform).transform,
                "hourHand", Obj("HourHand", 0f, 0f, clock.transform).transform, "timeSpeed", 60f, "startHour", 3, "_audioChannel", _audio, "_tickingSoundConfig", Sound("event:/SFX/ClockTick"));
        }

        /// <summary>One switch completes the room; the final door opens and the ending choice plays its timeline.</summary>
        private static void Ending()
        {
            Floor(-6f, 20f);
            Player(0f, 0f);
            var finalDoor = Door("FinalDoor", 7f);
            // The incomplete and complete zones both sit at x 4 as on-enter triggers, and
            // GameManager receives both objects.
            var incomplete = Zone("IncompleteZone", 4f, Talk(Line("Me", "The machine is dead. Something is still broken.")), true);
            var complete = Zone("CompleteZone", 4f, Talk(Line("Machine", "The loop can end here. Choose.",
                new DialogueChoice { text = "Fix the time machine", choiceID = "ending_fix_it", conditions = List<DialogueCondition>(), effects = List<DialogueEffect>(), jumpToLineIndex = -1 },
                new DialogueChoice { text = "Break the cycle", choiceID = "ending_break_cycle", conditions = List<DialogueCondition>(), effects = List<DialogueEffect>(), jumpToLineIndex = -1 })), true);
            // The epilogue is an interact zone at x 18, past the final door at 7.
            var epilogue = Zone("EpilogueZone", 18f, Talk(Line("Machine", "Calibrating... the loop closes behind you.")), false);

            var directors = new List<PlayableDirector>();
            foreach (var name in new[] { "EndingFix", "EndingBreak" })
            {
                var go = Obj(name, 0f, 0f);
                var director = go.AddComponent<PlayableDirector>();
                go.AddComponent<DialogueReceiver>();
                director.playableAsset = Asset<TimelineAsset>();
                // Each timeline is 5 seconds long. A dialogue marker at 1 second points to the
                // epilogue zone through the exposed name zone, which SetReferenceValue binds on
                // the director, and a hide marker sits at 4 seconds.
                var marker = director.playableAsset.markerTrack.CreateMarker<DialogueMarker>(1.0);
                marker.dialogueZone = new ExposedReference<GameObject> { exposedName = "zone" };
                director.SetReferenceValue("zone", epilogue.gameObject);
                director.playableAsset.markerTrack.CreateMarker<HideDialogueMarker>(4.0);
                director.playableAsset.duration = 5.0;
                directors.Add(director);
            }

            // directors[0] is EndingFix and directors[1] is EndingBreak, in the loop's order. One
            // required puzzle matches the single switch.
            var gameManager = Add<GameManager>(Obj("Progress", 0f, 0f), "_requiredPuzzles", 1, "_finalDoor", finalDoor, "_audioChannel", _audio,
                "_gameplayAmbience", Sound("event:/Ambience/Lab"), "_incompleteZoneTrigger", incomplete.gameObject, "_completeZoneTrigger", complete.gameObject,
                "_endingFixTimeMachine", directors[0], "_endingBreakCycle", directors[1]);
            SubPuzzleSwitch("Switch", 2f, gameManager, finalDoor);
        }

        /// <summary>A one-button sub-puzzle: solving it is one step of the room's progress and one signal to its door.</summary>
        private static void SubPuzzleSwitch(string name, float x, GameManager progress, DoorController door)
        {
            var button = Interactable(name, x, 0.5f, null, Color.white);
            // This PuzzleButton gets only its visuals, with no audio channel or sound.
            var puzzleButton = Add<PuzzleButton>(button, "_visuals", Sprite(Obj(name + "Cap", 0f, 0.3f, button.transform), Color.white));
            // The sequence manager sits on the button's own object, with an order that holds only
            // this button.
            var sub = Add<ButtonSequenceManager>(button, "_correctOrder", List(puzzleButton));
            // Solving reports one completed sub-puzzle to the progress manager and adds one signal
            // to the door.
            sub.OnPuzzleSolved.AddListener(progress.OnSubPuzzleCompleted);
            sub.OnPuzzleSolved.AddListener(door.AddSignal);
        }
    }
}
