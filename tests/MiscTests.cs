/*
 * Checks audio, decoration and event components by loading example rooms or by building small
 * scenes between Engine.BeginLoad and Engine.EndLoad. Each one drives the scene with typed
 * commands or direct Engine.Frame calls. It then asserts on Engine.Log lines or on the
 * RuntimeManager.Started records. Scenes whose whole log is compared line by line begin with
 * Engine.Reset. Helpers from Play load rooms by name, type input as command lines and find objects
 * by scene name.
 */
using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using Zenravo.Audio;
using Zenravo.Core.Events;
using Zenravo.Misc;
using Zenravo.Player;
using Zenravo.UI;
using static Example.Build;

namespace Zenravo.Tests
{
    public class MiscTests : Play
    {
        /// <summary>
        /// Single throws when the path started zero times or more than once, so each lookup also
        /// asserts that the event played exactly once.
        /// </summary>
        private static StartedEvent Started(string path) => RuntimeManager.Started.Single(e => e.Path == path);

        /// <summary>
        /// Compares with Quaternion.Angle instead of the Euler z value, so an angle of -90 also
        /// matches 270. The half-degree tolerance absorbs small per-frame drift, and the message
        /// reports the actual z when the check fails.
        /// </summary>
        private static void AssertTurned(Transform t, float degrees) => Assert.True(Quaternion.Angle(t.localRotation, Quaternion.Euler(0f, 0f, degrees)) < 0.5f, $"{t.name} at {t.localEulerAngles.z}");

        [Fact]
        public void SoundRequestsReachFmodWithTheirEventPositionAndParameters()
        {
            Load("music");
            Type("wait 30");
            // Calls the animation event directly instead of waiting for a walk cycle, so the
            // footstep's position must equal the player's position at that moment.
            Find("Player").GetComponentInChildren<AgentAnimationEventDispatcher>().Anim_Footstep();
            Assert.Equal(PlayerAt, Started("event:/SFX/Footstep").Position);
            WalkTo(-1.6f);
            // A running jump from x -1.6 is expected to hit the bell at (2, 0.15). Velocity above
            // 2 shows the hit speed reaches the event, and NoteIndex is expected to be 0.
            Type("move 1 0", "wait 5", "press jump", "wait 3", "release jump", "wait 36", "move 0 0");
            var bell = Started("event:/SFX/Bell");
            Assert.Equal(new Vector3(2f, 0.15f, 0f), bell.Position);
            Assert.True(bell.Parameters["Velocity"] > 2f);
            Assert.Equal(0f, bell.Parameters["NoteIndex"]);
            WalkTo(-2f);
            // Interacting at x -2 is expected to start the melody hint with MelodyIndex 1, and
            // pressing clone starts the clone sound with EventType 0.
            Type("press interact", "release interact", "wait 10", "press clone", "wait 10");
            Assert.Equal(1f, Started("event:/Music/MelodyHint").Parameters["MelodyIndex"]);
            Assert.Equal(0f, Started("event:/SFX/Clone").Parameters["EventType"]);
        }

        [Fact]
        public void CrateDragAndLiftLoopsPlayWhileMovingAndFadeWhenTheyStop()
        {
            Load("start");
            WalkTo(1.8f);
            Type("press interact", "move 1 0");
            // Runs up to 300 frames and stops early once the crate passes x 5.5, so the drag has
            // gone on for many frames before the counts are checked.
            for (int i = 0; i < 300 && Find("Crate").transform.position.x < 5.5f; i++) Engine.Frame();
            // A single start, at an x of 3.0, shows the loop starts once when dragging begins and
            // is not restarted every frame.
            Assert.Equal(1, Count("FMOD start event:/SFX/BoxDrag at (3.0"));
            Assert.False(Logged("FMOD stop event:/SFX/BoxDrag"));
            // Standing still for 30 frames while still holding the crate must already fade the
            // loop. A count of one after release shows the stop is not repeated.
            Type("move 0 0", "wait 30", "release interact");
            Assert.Equal(1, Count("FMOD stop event:/SFX/BoxDrag (ALLOWFADEOUT)"));
            WalkTo(Find("Crate").transform.position.x - 2.4f);
            // A running jump from 2.4 left of the crate, after which the walk to x 13 is expected
            // to start the lift loop at that x.
            Type("move 1 0", "wait 6", "press jump", "wait 40", "release jump");
            WalkTo(13f);
            Assert.True(Logged("FMOD start event:/SFX/Lift at (13.00, "));
            Assert.False(Logged("FMOD stop event:/SFX/Lift"));
            // After 120 more frames the lift has risen above y 2.7 and its loop has faded once.
            // BoxDrag still has one start because the crate was not dragged again.
            Type("wait 120");
            Assert.True(Find("Lift").transform.position.y > 2.7f);
            Assert.Equal(1, Count("FMOD stop event:/SFX/Lift (ALLOWFADEOUT)"));
            Assert.Equal(1, Count("FMOD start event:/SFX/BoxDrag"));
        }

        [Fact]
        public void CrateSlamsOnlyOnAFastLandingOnGroundAndDoesNotDragWhileFalling()
        {
            Load("start");
            var crate = Find("Crate").transform;
            crate.position = new Vector3(3f, 0.6f, 0f);
            Type("wait 30");
            // Dropping the crate onto the player is not a landing on the ground, so no BoxSlam
            // line of any kind may appear.
            crate.position = new Vector3(0f, 4f, 0f); // onto the player's head
            Type("wait 60");
            Assert.Equal(0, Count("BoxSlam"));
            crate.position = new Vector3(3f, 4f, 0f);
            // A diagonal throw from y 4 must log exactly one slam and then one drag start, both at
            // y 0.50 with x from 4.00 to 4.99. This shows the slide after landing starts the drag
            // loop only once the crate is grounded.
            Find<Rigidbody2D>("Crate").linearVelocity = new Vector2(2f, -1f);
            Type("wait 60");
            var sounds = Engine.Log.Where(l => l.Contains("/SFX/Box")).ToList();
            Assert.Equal(2, sounds.Count);
            Assert.Matches(@"^FMOD start event:/SFX/BoxSlam at \(4\.\d\d, 0\.50, 0\.00\)$", sounds[0]);
            Assert.Matches(@"^FMOD start event:/SFX/BoxDrag at \(4\.\d\d, 0\.50, 0\.00\)$", sounds[1]);
        }

        [Fact]
        public void AudioPlayerReplacesMusicAndAmbienceFadesStopsAndReleasesLoopsWhenDestroyed()
        {
            // The scene holds only an AudioPlayer and its channel, so the expected log lists every
            // sound the raises below produce.
            Engine.Reset();
            Engine.BeginLoad();
            var channel = Asset<AudioEventChannel>();
            var player = Add<AudioPlayer>(Obj("Audio", 0f, 0f), "_audioChannel", channel,
                "_powerRestoredSound", Sound("event:/SFX/PowerRestored"), "_endingStartedSound", Sound("event:/Music/Ending"));
            Engine.EndLoad();
            channel.PlayMusicRaise(Sound("event:/Music/A"));
            channel.PlayMusicRaise(Sound("event:/Music/B"));
            // Across the null request and the two stop requests, B is stopped exactly once and
            // nothing new starts.
            channel.PlayMusicRaise(null);
            channel.StopMusicRaise();
            channel.StopMusicRaise();
            channel.PlayAmbienceRaise(Sound("event:/Ambience/Lab"));
            channel.StopAmbienceRaise();
            // The attenuated loop starts at its given position and stays running until the player
            // is destroyed. The one-shot with a null sound adds no line.
            channel.PlayAttenuatedLoop(Sound("event:/SFX/Hum"), new Vector3(8f, 2.5f, 0f));
            channel.PlayOneShotRaise(null, Vector3.zero);
            channel.PowerRestoredRaise();
            channel.EndingStartedRaise();
            Type("wait 60");
            Assert.Equal(new[]
            {
                "FMOD start event:/Music/A at (0.00, 0.00, 0.00)",
                "FMOD stop event:/Music/A (ALLOWFADEOUT)",
                "FMOD start event:/Music/B at (0.00, 0.00, 0.00)",
                "FMOD stop event:/Music/B (ALLOWFADEOUT)",
                "FMOD start event:/Ambience/Lab at (0.00, 0.00, 0.00)",
                "FMOD stop event:/Ambience/Lab (ALLOWFADEOUT)",
                "FMOD start event:/SFX/Hum at (8.00, 2.50, 0.00)",
                "FMOD start event:/SFX/PowerRestored at (0.00, 0.00, 0.00)",
                "FMOD start event:/Music/Ending at (0.00, 0.00, 0.00)",
            }, Engine.Log);
            // Destroying the player must fade the Hum loop that is still running. The one-shot
            // raised afterwards logs nothing, so the log ends at ten lines with the Hum stop last.
            Object.Destroy(player.gameObject);
            Type("wait 1");
            channel.PlayOneShotRaise(Sound("event:/SFX/Late"), Vector3.zero);
            Assert.Equal("FMOD stop event:/SFX/Hum (ALLOWFADEOUT)", Engine.Log.Last());
            Assert.Equal(10, Engine.Log.Count);
        }

        [Fact]
        public void SpatialSourcePlaysOnStartWhereItIsAndAMovingSourceWithoutConfigNeverStarts()
        {
            Engine.Reset();
            Engine.BeginLoad();
            // A kinematic lift rises at 2 units per second with a MovingPlatformSoundSource that
            // has no config. It must move, yet never log a start.
            var lift = Obj("Lift", 0f, 0f);
            Body(lift, RigidbodyType2D.Kinematic).linearVelocity = new Vector2(0f, 2f);
            lift.AddComponent<MovingPlatformSoundSource>();
            var hum = Add<SimpleSpatialAudioSource>(Obj("Hum", 3f, 1f), "_audioConfig", Sound("event:/Ambience/Hum"));
            // With _playOnStart false, Quiet stays silent, so Hum's start at its own position is
            // the only log line.
            Add<SimpleSpatialAudioSource>(Obj("Quiet", 0f, 0f), "_audioConfig", Sound("event:/Ambience/Quiet"), "_playOnStart", false);
            Engine.EndLoad();
            Type("wait 30");
            Assert.True(lift.transform.position.y > 0.5f);
            Assert.Equal(new[] { "FMOD start event:/Ambience/Hum at (3.00, 1.00, 0.00)" }, Engine.Log);
            // Calling Play on the source that is already playing first fades out the running
            // instance, which becomes the second log line.
            hum.Play();
            Assert.Equal("FMOD stop event:/Ambience/Hum (ALLOWFADEOUT)", Engine.Log[1]);
            // Destroying the source adds a final fade-out stop of its instance.
            Object.Destroy(hum.gameObject);
            Type("wait 1");
            Assert.Equal("FMOD stop event:/Ambience/Hum (ALLOWFADEOUT)", Engine.Log.Last());
        }

        [Fact]
        public void ClockHandsFollowTheFastTimeFromTheStartHour()
        {
            Load("story");
            Type("wait 135");
            // Negative z angles are clockwise turns. After 135 frames the hands are expected at
            // -90, -12 and -91 degrees.
            AssertTurned(Find("SecondHand").transform, -90f);
            AssertTurned(Find("MinuteHand").transform, -12f);
            AssertTurned(Find("HourHand").transform, -91f);
        }

        [Fact]
        public void RotatorsTurnAtTheirSpeedAndTheBellMotorFollowsASineOfTime()
        {
            Engine.Reset();
            Engine.BeginLoad();
            // Clockwise direction gives a negative z angle, so after 60 frames the fan is expected
            // at -90. The UI rotator, with no direction set, is expected at +45.
            var sprite = Add<SpriteRotator>(Obj("Fan", 0f, 0f), "rotationSpeed", 90f, "direction", SpriteRotator.RotateDirection.Clockwise);
            var icon = Obj("Icon", 0f, 0f);
            icon.AddComponent<RectTransform>();
            Add<UI_Rotator>(icon, "rotationSpeed", 45f);
            var bell = Obj("Bell", 5f, 0f);
            Body(bell, RigidbodyType2D.Dynamic);
            var joint = bell.AddComponent<HingeJoint2D>();
            // With randomizeStart false there is no phase offset, so each motor speed must equal
            // sin(time × 3) × 50.
            Add<PhysicsBellSwinger>(bell, "speed", 3f, "maxMotorSpeed", 50f, "randomizeStart", false);
            Engine.EndLoad();
            float last = 0f;
            int changes = 0;
            // Only frames where the motor speed changed are counted and checked. More than 40
            // changes in 60 frames shows the speed is recomputed nearly every frame.
            for (int i = 0; i < 60; i++)
            {
                Engine.Frame();
                if (joint.motor.motorSpeed == last) continue;
                last = joint.motor.motorSpeed;
                changes++;
                Assert.Equal(Mathf.Sin(Time.time * 3f) * 50f, last, 3);
            }
            Assert.True(joint.useMotor);
            Assert.True(changes > 40);
            AssertTurned(sprite.transform, -90f);
            AssertTurned(icon.transform, 45f);
        }

        [Fact]
        public void RunningGeneratorPulsesItsScaleJustAboveBase()
        {
            Load("cables");
            var generator = Find("Generator");
            // Switched mid-pulse of the broken state, so the running pulse must start again from base.
            for (int i = 0; i < 300 && generator.transform.localScale.x < 1.02f; i++) Engine.Frame();
            // Switching happens once the broken-state pulse has pushed the scale to at least 1.02
            // or the 300-frame limit runs out.
            generator.GetComponent<GeneratorAnimator>().SetState(GeneratorAnimator.GeneratorState.Running);
            var scales = Enumerable.Range(0, 60).Select(_ => { Engine.Frame(); return generator.transform.localScale; }).ToList();
            // The scale stays between base 1 and 1.0201, and x equals y, so the pulse is uniform.
            // The peak above 1.018 and the dip near 1 after frame 20 show a full pulse up and back
            // down.
            Assert.All(scales, s => Assert.InRange(s.x, 0.999f, 1.0201f));
            Assert.All(scales, s => Assert.Equal(s.x, s.y));
            Assert.True(scales.Max(s => s.x) > 1.018f);
            Assert.True(scales.Skip(20).Min(s => s.x) < 1.002f);
        }

        [Fact]
        public void BellSwingsAfterALandingAndSnapsBackToRestWhenItFades()
        {
            Load("music");
            var bell = Find("BellRedBell").transform;
            WalkTo(0.5f);
            // Walking right from x 0.5 for 20 frames is expected to tilt the bell by more than a
            // degree. Sixty frames later its rotation must be exactly identity, so it snaps to
            // rest rather than only coming close.
            Type("move 1 0", "wait 20", "move 0 0");
            Assert.True(Quaternion.Angle(bell.localRotation, Quaternion.identity) > 1f);
            Type("wait 60");
            Assert.Equal(Quaternion.identity, bell.localRotation);
        }

        [Fact]
        public void RaisedGameEventRunsEnabledListenersEvenWhenOneUnregistersMidRaise()
        {
            Engine.Reset();
            Engine.BeginLoad();
            var raised = Asset<GameEvent>();
            // Listener 0 counts a run and then disables itself during the first raise, and
            // listener 2 starts disabled. The expected {1, 2, 0} means listener 1 still runs in
            // that first raise and is the only listener in the second.
            var runs = new int[3];
            var listeners = new GameEventListener[3];
            for (int i = 0; i < 3; i++)
            {
                // Copies i so that each closure increments its own slot and not the final value of
                // the loop variable.
                int index = i;
                var response = new UnityEvent();
                response.AddListener(() => runs[index]++);
                if (i == 0) response.AddListener(() => listeners[0].enabled = false);
                listeners[i] = Add<GameEventListener>(Obj("Listener" + i, 0f, 0f), "_event", raised, "_response", response);
            }
            listeners[2].enabled = false;
            Engine.EndLoad();
            raised.Raise();
            raised.Raise();
            Assert.Equal(new[] { 1, 2, 0 }, runs);
        }

        [Fact]
        public void DropdownButtonShowsTheSelectedValuesOrTheErrorWithoutASelection()
        {
            Engine.Reset();
            Engine.BeginLoad();
            var plain = Obj("Plain", 0f, 0f).AddComponent<TMP_Dropdown>();
            var placeholder = Obj("Placeholder", 0f, 0f).AddComponent<TMP_Dropdown>();
            var text = Text("Result", null);
            var sample = Add<DropdownSample>(Obj("Sample", 0f, 0f), "text", text, "dropdownWithoutPlaceholder", plain, "dropdownWithPlaceholder", placeholder);
            Engine.EndLoad();
            // Values 2 and 0 produce the joined text. Setting the placeholder dropdown to -1
            // counts as having no selection and shows the error.
            plain.value = 2;
            placeholder.value = 0;
            sample.OnButtonClick();
            Assert.Equal("Selected values:\n2 - 0", text.text);
            placeholder.value = -1;
            sample.OnButtonClick();
            Assert.Equal("Error: Please make a selection", text.text);
        }

        [Fact]
        public void CollisionDebuggerLogsOneLineForAHitAndOneForAnOverlap()
        {
            Engine.Reset();
            Engine.BeginLoad();
            // The floor's top is at y 0, so the box falls from y 4 through the trigger zone at y
            // 2. Exactly one trigger line and then one collision line means resting contact after
            // landing is not logged again.
            Solid("Floor", 0f, -0.5f, 10f, 1f);
            Box(Obj("Zone", 0f, 2f), 2f, 1f, true);
            var box = Obj("Box", 0f, 4f);
            Box(box, 1f, 1f);
            Body(box, RigidbodyType2D.Dynamic);
            box.AddComponent<CollisionDebugger>();
            Engine.EndLoad();
            Type("wait 120");
            Assert.Equal(new[] { "[TRIGGER] Box overlapped Zone", "[COLLISION] Box hit Floor" }, Engine.Log);
        }
    }
}
