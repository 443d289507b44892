/*
 * Drives the puzzle scenes through scripted input and frame steps inherited from Play, then checks
 * positions, sprite colours, component state and the log. Each test loads a named scene, moves the
 * player with WalkTo, feeds input and wait commands through Type, and reads results with Find,
 * Count and Logged. Some tests build extra objects between Engine.BeginLoad and Engine.EndLoad
 * with the Lamp and TestDoor helpers, and set private fields by name through Engine.Set or
 * Build.Add. The private helpers bundle the common walk-and-interact steps, so the tests read as
 * puzzle moves.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Zenravo.Player;
using Zenravo.Puzzles;

namespace Zenravo.Tests
{
    /// <summary>
    /// The helpers below are static, so WalkTo, Type, Find and the other members they call from
    /// Play are static too.
    /// </summary>
    public class PuzzleTests : Play
    {
        [Fact]
        public void ButtonsPressedInOrderOpenTheDoorWithItsCueLit()
        {
            Load("buttons");
            float closedY = Find("Door").transform.position.y;
            // These positions are the solving order; the next test shows that pressing the button
            // at 4 and then the one at 6 is wrong.
            foreach (float x in new[] { 4f, 2f, 6f })
            {
                WalkTo(x);
                // Each press is released and followed by 10 frames before the walk to the next
                // button.
                Type("press interact", "release interact", "wait 10");
            }
            Type("wait 120");
            // Open means more than 3.5 above the closed height, which the next test shows is 2.
            Assert.True(Find("Door").transform.position.y > closedY + 3.5f);
            Assert.Equal(Color.green, Find("Cue(Clone)").GetComponent<SpriteRenderer>().color);
            // The first dot's object is inactive once the sequence is solved.
            Assert.False(Find("Dots").transform.GetChild(0).gameObject.activeSelf);
        }

        [Fact]
        public void ButtonSequenceResetsOnAWrongPressAndOnItsTimeout()
        {
            Load("buttons");
            // Dot0 marks the first step of the sequence, and ButtonBCap is the cap of the button
            // at x 4.
            var dot = Find<SpriteRenderer>("Dot0");
            var first = Find<SpriteRenderer>("ButtonBCap");
            Press(4f);
            Assert.Equal(Color.gray, dot.color);
            Assert.Equal(Color.green, first.color);

            // A press at 6 right after 4 is out of order and turns both the dot and the cap back
            // to white.
            Press(6f);
            Type("wait 20");
            Assert.Equal(Color.white, dot.color);
            Assert.Equal(Color.white, first.color);

            // Timeout: Press waits 10 frames, so the dot is still gray 110 frames after the press
            // and white by 140, which puts the timeout between them.
            Press(4f);
            Type("wait 100");
            Assert.Equal(Color.gray, dot.color);
            Type("wait 30");
            Assert.Equal(Color.white, dot.color);
            // The door stays at its closed height of 2, compared to two decimals.
            Assert.Equal(2f, Find("Door").transform.position.y, 2);
        }

        [Fact]
        public void BellsAndDrumInOrderOpenTheDoorInTheBellColoursAndTheHintWaitsForItsCooldown()
        {
            Load("music");
            WalkTo(-2f);
            // The second interact comes only 10 frames after the first, so the single counted hint
            // start shows it fell inside the cooldown.
            Type("press interact", "release interact", "wait 10", "press interact", "release interact");
            Assert.Equal(1, Count("FMOD start event:/Music/MelodyHint"));
            Type("wait 120", "press interact", "release interact");
            // After 120 more frames the hint starts again; the full text with position and
            // MelodyIndex=1 matches both starts.
            Assert.Equal(2, Count("FMOD start event:/Music/MelodyHint at (0.00, 0.00, 0.00) [MelodyIndex=1]"));

            // Walking from -2 to 6 crosses the bells and reaches the drum, which finishes the
            // melody.
            WalkTo(6f);
            Type("wait 60");
            Assert.True(Find("Door").transform.position.y > 5.5f);
            var cues = Cues();
            // Three cues: the first two carry the bells' red and blue on their first child, and
            // all three turn green.
            Assert.Equal(3, cues.Length);
            Assert.Equal(Color.red, cues[0].transform.GetChild(0).GetComponent<SpriteRenderer>().color);
            Assert.Equal(Color.blue, cues[1].transform.GetChild(0).GetComponent<SpriteRenderer>().color);
            Assert.Equal(3, LitCues());
        }

        [Fact]
        public void MelodyResetsOnItsTimeoutAndOnAWrongNoteThenPlaysAgain()
        {
            Load("music");
            WalkTo(4f);
            Type("wait 120");
            // The walk to 4 has struck two notes, and 70 more frames time the melody out and clear
            // every cue.
            Assert.Equal(2, LitCues());
            Type("wait 70");
            Assert.Equal(0, LitCues());

            // The drum is now a wrong first note; it must play again once the melody restarts.
            WalkTo(6f);
            // Two resets are logged: one from the timeout and one from the drum struck as a wrong
            // first note.
            Assert.Equal(2, Count("Puzzle Melody Reset!"));
            Assert.Equal(0, LitCues());

            WalkTo(-1f);
            // 190 frames match the 120 + 70 that emptied the cues above, so notes struck on the
            // walk back have timed out before the final run to the drum.
            Type("wait 190");
            WalkTo(6f);
            Type("wait 60");
            Assert.Equal(3, LitCues());
            Assert.True(Find("Door").transform.position.y > 5.5f);
        }

        [Fact]
        public void BellsIgnoreLandingsWhileTheWorldIsFrozen()
        {
            Load("music");
            // The clone press freezes the world; the player then moves right for 50 frames, and no
            // bell may sound or light a cue.
            Type("wait 30", "press clone", "release clone", "wait 20", "move 1 0", "wait 50", "move 0 0");
            Assert.False(Logged("event:/SFX/Bell"));
            Assert.Equal(0, LitCues());
        }

        [Fact]
        public void BothCablesInTheirSocketsStartTheGenerator()
        {
            Load("cables");
            // The first cable is carried from 3.5 to the socket at 6, the second from 4.9 to the
            // one at 8.
            Carry(3.5f, 6f);
            WalkTo(4.5f);
            Carry(4.9f, 8f);
            Type("wait 10");
            Assert.True(Find<CablePuzzleManager>("CableRoom").IsSolved);
            var smoke = Find<ParticleSystem>("Smoke");
            Assert.True(smoke.isPlaying && smoke.emission.enabled);
            Assert.Equal(2, Count("FMOD start event:/SFX/CableInsert"));
            // The generator loop starts at the generator's position, (8, 2.5, 0).
            Assert.True(Logged("FMOD start event:/SFX/GeneratorLoop at (8.00, 2.50, 0.00)"));
            Assert.True(Logged("FMOD start event:/SFX/GeneratorSolved"));
        }

        [Fact]
        public void OneCableAloneResetsAfterTheGracePeriodButNotWhileTheOtherIsHeld()
        {
            Load("cables");
            var socket = Find<CableSocket>("Socket1");
            Carry(3.5f, 6f);
            // The frame of the first insertion is the base for the timed checks below.
            int inserted = Time.frameCount;
            WalkTo(4.5f);
            WalkTo(4.9f);
            // Holding the other cable past the grace period only restarts the timer.
            Type("press interact", "release interact");
            // Interacting near 4.9 picks up CableB, which keeps the lone cable from resetting.
            Assert.True(Find<CableVerlet>("CableB").IsGrabbed);
            // Steps the gap between now and 210 frames after the insertion, so the check lands
            // there however long the walks took.
            Engine.Frame(inserted + 210 - Time.frameCount);
            Assert.True(socket.IsAttached);
            Assert.False(Logged("GeneratorFail"));

            // Dropping CableB restarts the grace timer.
            Type("press interact", "release interact");
            Engine.Frame(inserted + 350 - Time.frameCount);
            // Three seconds after that restart, the lone cable and its partner go back to their anchors.
            Assert.True(socket.IsAttached);
            // At most 30 extra frames, so the reset has to come between 350 and 380 frames after
            // the first insertion.
            for (int i = 0; i < 30 && socket.IsAttached; i++) Engine.Frame();
            Assert.False(socket.IsAttached);
            Assert.Equal(1, Count("FMOD start event:/SFX/GeneratorFail"));
            // Both cables go back to their anchors, (4, 4) and (6, 4).
            Assert.Equal(new Vector3(4f, 4f, 0f), Find("CableA").transform.position);
            Assert.Equal(new Vector3(6f, 4f, 0f), Find("CableB").transform.position);
        }

        [Fact]
        public void CableCopyWithTheSameIdLeavesTheRegistryAndAPuzzleWithoutGeneratorOrEndsStillResets()
        {
            Load("cables");
            var cable = Find<CableVerlet>("CableA");
            // The inactive copy shares the original's id, and the registry still maps CableA to
            // the original.
            Object.Instantiate(cable, new Vector3(-4f, 0.8f, 0f), Quaternion.identity).gameObject.SetActive(false);
            Assert.Same(cable, CableVerlet.ActiveCables["CableA"]);

            // With no generator and no cable ends container, the lone cable still has to reset
            // after 200 frames.
            Engine.Set(Find<CablePuzzleManager>("CableRoom"), "_generator", null);
            Engine.Set(cable, "_cableEndsContainer", null);
            Carry(3.5f, 6f);
            Type("wait 200");
            Assert.False(Find<CableSocket>("Socket1").IsAttached);
            cable.SetPhysicsActive(false);
            // Turning physics off leaves the body kinematic.
            Assert.Equal(RigidbodyType2D.Kinematic, cable.GetComponent<Rigidbody2D>().bodyType);
        }

        [Fact]
        public void CrateOnThePlateOpensTheDoorAndTheLiftRaisesThePlayerStandingOnIt()
        {
            Load("start");
            var crate = Find("Crate").transform;
            WalkTo(2.2f);
            Type("press interact", "move 1 0");
            // Interact is held while moving right, for at most 600 frames, until the crate reaches
            // 5.6 and rests on the plate.
            for (int i = 0; i < 600 && crate.position.x < 5.6f; i++) Engine.Frame();
            Type("move 0 0", "release interact", "wait 60");
            Assert.True(Find("Door").transform.position.y > 5.5f);

            // Starting 2.4 left of the crate, the player runs, jumps over it and lands beyond.
            WalkTo(crate.position.x - 2.4f);
            Type("move 1 0", "wait 6", "press jump", "wait 30", "release jump", "move 0 0", "wait 20");
            WalkTo(13f);
            Type("wait 90");
            // Standing on the lift parents the player to it, so the player rises with it.
            Assert.Same(Find("Lift").transform, Find("Player").transform.parent);
            Assert.True(Find("Lift").transform.position.y > 2.5f);
            Assert.True(PlayerAt.y > 2.5f);

            WalkTo(10.5f);
            Type("wait 120");
            Assert.Null(Find("Player").transform.parent);
            // Once the player leaves, the parent is cleared and the lift goes back to -0.25.
            Assert.Equal(-0.25f, Find("Lift").transform.position.y, 2);
        }

        [Fact]
        public void PlatesCountOnlyWhatTheirFilterAcceptsStackAndIgnoreBodiesWhileRecording()
        {
            Load("start");
            Engine.BeginLoad();
            // Plates at -5, -3 and -1.5, each 1.2 wide, so each spans 0.6 either side of its x.
            var everything = Lamp(-5f, PressurePlate.FilterType.Everything);
            var heavy = Lamp(-3f, PressurePlate.FilterType.HeavyObjectsOnly);
            var agents = Lamp(-1.5f, PressurePlate.FilterType.AgentsOnly);
            var box = Build.Obj("Box", 1.5f, 0.5f);
            Build.Box(box, 1f, 1f);
            // A dynamic body of mass 10 that the heavy filter must reject.
            Build.Body(box, RigidbodyType2D.Dynamic, 10f);
            Engine.EndLoad();
            var crate = Find("Crate").transform;

            // A box of mass 10 is not heavy; a crate is no agent.
            Put(box.transform, -3f);
            Put(crate, -1.5f);
            Assert.Equal(Color.white, heavy.color);
            Assert.Equal(Color.white, agents.color);

            // The box at -5.45 spans -5.95 to -4.95 and overlaps the Everything plate, which spans
            // -5.6 to -4.4.
            Put(box.transform, -5.45f);
            Put(crate, -3f);
            WalkTo(-1.5f);
            Assert.Equal(Color.green, everything.color);
            Assert.Equal(Color.green, heavy.color);
            Assert.Equal(Color.green, agents.color);

            // Two bodies on one plate: it stays down until the last one leaves.
            Put(crate, -4.35f);
            // Red means released: moving the crate off the heavy plate releases it, while the
            // Everything plate now holds both bodies.
            Assert.Equal(Color.red, heavy.color);
            Put(box.transform, 1.5f);
            // Everything stays green with the crate alone and goes red only once the crate leaves
            // too.
            Assert.Equal(Color.green, everything.color);
            Put(crate, 3f);
            Assert.Equal(Color.red, everything.color);

            // Once recording has begun, a crate put back on the Everything plate leaves its lamp
            // red.
            Type("press clone", "release clone", "wait 30");
            Assert.True(Find<PlayerInputHandler>("Player").IsRecording);
            Put(crate, -5f);
            Assert.Equal(Color.red, everything.color);
        }

        [Fact]
        public void DoorOpensOnItsSignalCountLightingOneCueEachAndALatchedDoorStaysOpen()
        {
            Load("start");
            Engine.BeginLoad();
            var cue = Engine.MakePrefab(Build.Obj("Light", 0f, 0f));
            // The cue prefab shows green when lit over a white base sprite.
            Build.Add<DoorVisualCue>(cue, "_onColor", Color.green, "_baseSpriteRenderer", Build.Sprite(Build.Obj("LightBase", 0f, 0f, cue.transform), Color.white));
            // Each door is a 1 × 4 solid at height 2 that opens by 4, to 6; one needs two signals,
            // the other latches.
            var pair = TestDoor("PairDoor", -2f, cue, "_requiredSignals", 2);
            var latch = TestDoor("LatchDoor", -4f, cue, "_stayOpenForever", true);
            Engine.EndLoad();
            // The new doors get one frame before the first signal.
            Type("wait 1");

            pair.AddSignal();
            Type("wait 60");
            // One cue per required signal: one signal lights one of two cues and the door stays
            // closed at 2.
            Assert.Equal(new[] { true, false }, Lit(pair));
            Assert.Equal(2f, pair.transform.position.y, 2);
            pair.AddSignal();
            Type("wait 60");
            Assert.Equal(new[] { true, true }, Lit(pair));
            Assert.Equal(6f, pair.transform.position.y, 2);
            // Losing a signal unlights a cue and closes the door again.
            pair.RemoveSignal();
            Type("wait 150");
            Assert.Equal(new[] { true, false }, Lit(pair));
            Assert.Equal(2f, pair.transform.position.y, 2);

            latch.AddSignal();
            Type("wait 60");
            latch.RemoveSignal();
            // The latched door stays open at 6 through removal and a reset, even though the reset
            // unlights its cue.
            latch.ResetSignals();
            Type("wait 150");
            Assert.Equal(new[] { false }, Lit(latch));
            Assert.Equal(6f, latch.transform.position.y, 2);
        }

        private static void Press(float x)
        {
            WalkTo(x);
            Type("press interact", "release interact", "wait 10");
        }

        /// <summary>Picks up the cable near one spot and drops it at another.</summary>
        private static void Carry(float from, float to)
        {
            WalkTo(from);
            // Interact picks up the cable, and interacting again at the target drops it, with 5
            // and 10 frames to settle.
            Type("press interact", "release interact", "wait 5");
            WalkTo(to);
            Type("press interact", "release interact", "wait 10");
        }

        private static DoorVisualCue[] Cues() => Find("Door").GetComponentsInChildren<DoorVisualCue>();

        /// <summary>
        /// A cue counts as lit only when its own renderer is exactly green.
        /// </summary>
        private static int LitCues() => Cues().Count(c => c.GetComponent<SpriteRenderer>().color == Color.green);

        private static bool[] Lit(DoorController door) =>
            door.GetComponentsInChildren<DoorVisualCue>().Select(c => c.GetComponent<SpriteRenderer>().color == Color.green).ToArray();

        private static void Put(Transform body, float x)
        {
            // Places the body at height 0.5, resting on the plates, then waits 5 frames for the
            // plates to react.
            body.position = new Vector3(x, 0.5f, 0f);
            Type("wait 5");
        }

        /// <summary>A plate whose receiver shows its state on a lamp: white untouched, green active, red released.</summary>
        private static SpriteRenderer Lamp(float x, PressurePlate.FilterType filter)
        {
            // The plate is 1.2 wide and 0.2 tall at height 0.1; its lamp floats at height 3 above
            // it.
            var plate = Build.Obj(filter + "Plate", x, 0.1f);
            Build.Box(plate, 1.2f, 0.2f, true);
            var lamp = Build.Sprite(Build.Obj(filter + "Lamp", x, 3f), Color.white);
            // The receiver sits on its own object at the origin and is wired to the plate as its
            // target.
            var receiver = Build.Add<SignalReceiver>(Build.Obj(filter + "Signal", 0f, 0f), "_visuals", lamp);
            Build.Add<PressurePlate>(plate, "_filterType", filter, "_target", receiver);
            return lamp;
        }

        private static DoorController TestDoor(string name, float x, GameObject cue, string setting, object value)
        {
            var door = Build.Solid(name, x, 2f, 1f, 4f);
            Build.Body(door, RigidbodyType2D.Kinematic);
            // Every test door opens by (0, 4); the one extra setting is applied by field name.
            return Build.Add<DoorController>(door, "_moveOffset", new Vector3(0f, 4f, 0f), "_cuePrefab", cue, setting, value);
        }
    }
}
