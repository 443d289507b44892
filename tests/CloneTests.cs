/*
 * Exercises the clone mechanic end to end through the Play harness: each test loads a level, types
 * scripted input lines such as "wait 30" or "press clone", then asserts on time scale, UI panels,
 * positions, sprite alpha and private fields read with Engine.Get. Record brings a level to a
 * clone that has materialized and is recording, and Peak steps single frames to track height. The
 * timer text drops by 0.5 s over 30 frames and by 2.5 s over 150, so one waited frame counts as a
 * sixtieth of a second.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Zenravo.Cloning;
using Zenravo.Core;
using Zenravo.Puzzles;

namespace Zenravo.Tests
{
    public class CloneTests : Play
    {
        /// <summary>A child of the canvas, found even while it is hidden.</summary>
        private static GameObject Ui(string name) => Find("Canvas").transform.Find(name).gameObject;

        private static TextMeshProUGUI TimerText => Ui("Timer").transform.Find("TimerText").GetComponent<TextMeshProUGUI>();

        /// <summary>
        /// SingleOrDefault gives null once the replay is gone and throws if two ClonePlayback
        /// objects exist, so each assert through it also checks that at most one replay is alive.
        /// </summary>
        private static ClonePlayback Replay => UnityEngine.Object.FindObjectsByType<ClonePlayback>().SingleOrDefault();

        private static float Alpha(GameObject go) => go.GetComponentInChildren<SpriteRenderer>().color.a;

        /// <summary>
        /// In the clone room: aims the hologram with the given move for a second from the player at
        /// x=0, releases it, waits until the clone has materialized, then types the recording input.
        /// </summary>
        private static void Record(string aim, params string[] run)
        {
            Load("clone");
            // The aim move is held for 60 frames and zeroed before release, so the hologram stays
            // where that input carried it; the last 20 frames cover the clone's fade-in.
            Type("wait 30", "press clone", aim, "wait 60", "move 0 0", "release clone", "wait 20");
            Type(run);
        }

        /// <summary>The highest y the object reaches over the frames.</summary>
        private static float Peak(Func<GameObject> who, int frames)
        {
            // Returned unchanged if the object never exists during the frames; who is asked again
            // each frame because the object may be destroyed midway.
            float top = float.MinValue;
            for (int i = 0; i < frames; i++)
            {
                Engine.Frame();
                if (who()) top = Mathf.Max(top, who().transform.position.y);
            }
            return top;
        }

        [Fact]
        public void ClonePressStopsTimeForTheHologramThenTheCloneRecordsWhileTheWorldIsFrozen()
        {
            Load("clone");
            Type("wait 30", "press clone", "move 1 0", "wait 60");
            var hologram = Find("Hologram(Clone)");
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Ui("TimeStopFX").activeSelf);
            Assert.True(Find<LineRenderer>("CloneSpawner").enabled);
            // At full input the hologram covers about 5 units in 60 frames while the player stays
            // at x=0.
            Assert.InRange(hologram.transform.position.x, 4.8f, 5.2f);
            Assert.InRange(PlayerAt.x, -0.05f, 0.05f);

            Type("wait 90");
            // 90 more frames at that speed would reach 12.5, so the range shows the hologram held
            // at about 10.
            Assert.InRange(hologram.transform.position.x, 9.9f, 10.01f);
            Type("move -1 -1", "wait 180");
            Assert.InRange(hologram.transform.position.x, -2.1f, -1.9f);
            Assert.InRange(hologram.transform.position.y, -0.05f, 0.05f);
            Type("move 1 0", "wait 84");
            // 84 frames at 5 units per 60 frames is 7 units, bringing it from about -2 back to 5.
            Assert.InRange(hologram.transform.position.x, 4.8f, 5.2f);

            Type("move 0 0", "release clone", "wait 1");
            var clone = Find("Clone(Clone)");
            Assert.Null(Find("Hologram(Clone)"));
            Assert.False(Find<LineRenderer>("CloneSpawner").enabled);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Ui("RecordingFX").activeSelf);
            // One frame after release the clone is still fading in; its alpha reaches 1 after 20
            // frames in all.
            Assert.InRange(Alpha(clone), 0.01f, 0.5f);
            Assert.False(Ui("Timer").activeSelf);

            Type("wait 19");
            Assert.Equal(1f, Alpha(clone));
            Assert.Equal("5.0s", TimerText.text);
            Assert.True(TimeManager.Instance.IsWorldFrozen);
            // With the world frozen only the clone moves, and 30 frames take the timer from 5.0s
            // to 4.5s.
            Type("move 1 0", "wait 30");
            Assert.InRange(clone.GetComponent<Rigidbody2D>().linearVelocity.x, 5.8f, 6.05f);
            Assert.True(clone.transform.position.x > 7f);
            Assert.InRange(PlayerAt.x, -0.05f, 0.05f);
            Assert.Equal("4.5s", TimerText.text);

            Type("move 0 0", "press clone", "release clone", "wait 1");
            Assert.False(Ui("Timer").activeSelf);
            Assert.False(Ui("RecordingFX").activeSelf);
            Assert.False(TimeManager.Instance.IsWorldFrozen);
            Assert.True(Ui("CloneTutorial").activeSelf);
            Assert.True(Alpha(Find("Crate")) < 1f);
        }

        [Fact]
        public void ReplayCopyRepeatsTheRunOntoThePlateHoldingTheDoorOpenThenFadesAway()
        {
            Record("move 1 0", "move 1 0", "wait 20", "move 0 0", "wait 40");
            float recordedX = Find("Clone(Clone)").transform.position.x;
            Assert.InRange(recordedX, 6.6f, 7.4f);
            Type("press clone", "release clone", "wait 1");
            var replay = Replay;
            // The replay starts at x=5, where the clone materialized, not where it stopped.
            Assert.InRange(replay.transform.position.x, 4.95f, 5.05f);
            var door = Find("Door").transform;

            Type("wait 120");
            // After 120 frames the replay has repeated the run to the recorded stop within 0.05,
            // and the door has risen above 5.9.
            Assert.InRange(replay.transform.position.x, recordedX - 0.05f, recordedX + 0.05f);
            Assert.True(door.position.y > 5.9f);

            Type("wait 185");
            // Between 305 and 330 frames in, the replay fades out and is destroyed; the door then
            // sinks again.
            Assert.True(Alpha(replay.gameObject) < 1f);
            Type("wait 25");
            Assert.Null(Replay);
            Type("wait 60");
            Assert.True(door.position.y < 5.5f);
        }

        [Fact]
        public void RecorderPadsTheClipToTheFullTimeWithFramesHoldingTheLastPosition()
        {
            Record("move 1 0", "move 1 0", "wait 20", "move 0 0", "wait 40");
            Vector2 stoppedAt = Find("Clone(Clone)").transform.position;
            Type("press clone");
            var clip = (ReplayClip)Engine.Get(Replay, "_clip");

            // CeilToInt(5 s / 0.02 s) steps, however short the take was.
            Assert.Equal(250, clip.Frames.Count);
            // SkipWhile keeps every frame from the first padding frame on, so the All check also
            // proves no recorded frame follows padding.
            var padding = clip.Frames.SkipWhile(f => !f.IsPadding).ToList();
            // The take lasted about one second, some 50 steps of 0.02 s, leaving roughly 200 of
            // the 250 as padding.
            Assert.InRange(padding.Count, 190, 205);
            Assert.All(padding, f => Assert.True(f.IsPadding && f.MoveInput == Vector2.zero && f.Position == stoppedAt));
            Assert.Contains(clip.Frames, f => f.MoveInput.x == 1f);
        }

        [Fact]
        public void ReplayInThePushZoneRunsOnPhysicsCancelsItsJumpOnceAndTheNextClonePressDismissesIt()
        {
            Load("clone");
            Type("wait 30", "press jump", "wait 6", "release jump");
            float playerPeak = Peak(() => Find("Player"), 80);

            // Aiming at -0.2 for 60 frames puts the hologram near x=-1 (0.2 of 5 units); the
            // recorded jump repeats the player's earlier one so the peaks can be compared.
            Record("move -0.2 0", "press jump", "wait 6", "release jump", "wait 80", "press clone", "release clone");
            var replay = Replay;
            Assert.InRange(replay.transform.position.x, -1.05f, -0.95f);
            // The lambda yields null once the replay is destroyed, and Peak skips those frames.
            Assert.InRange(Peak(() => replay ? replay.gameObject : null, 80), playerPeak - 0.15f, playerPeak + 0.15f);
            Assert.Equal(ReplayMode.PhysicsOnly, Engine.Get(replay, "_currentMode"));

            // With a replay alive, a clone press dismisses it instead of aiming; only the next
            // press brings up a hologram.
            Type("press clone", "release clone", "wait 1");
            Assert.Null(Find("Hologram(Clone)"));
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Alpha(replay.gameObject) < 1f);
            Type("wait 20");
            Assert.Null(Replay);
            Type("press clone");
            Assert.NotNull(Find("Hologram(Clone)"));
        }

        [Fact]
        public void TimerRunningOutReturnsControlShowingZeroAndHidingTheTimer()
        {
            // 150 frames are 2.5 s, half of the 5 s take, and no replay exists while recording.
            Record("move 1 0", "wait 150");
            Assert.Equal("2.5s", TimerText.text);
            Assert.Null(Replay);

            Type("wait 150");
            Assert.Equal("0.0s", TimerText.text);
            Assert.False(Ui("Timer").activeSelf);
            Assert.False(TimeManager.Instance.IsWorldFrozen);
            Assert.NotNull(Replay);
            Type("move -1 0", "wait 30");
            Assert.True(PlayerAt.x < -1f);
        }

        [Fact]
        public void TimeStopPausesDoorsAndPlatformsUntilTimeResumes()
        {
            Load("start");
            var door = Find("Door").transform;
            var lift = Find("Lift").transform;
            Find<DoorController>("Door").AddSignal();
            Find<PlatformController>("Lift").AddSignal();
            Type("wait 10");
            float doorY = door.position.y;
            float liftY = lift.position.y;
            Assert.True(doorY > 2.1f && liftY > -0.2f);

            // SetTimeStop is called directly, outside the clone flow, so the pause comes from the
            // time stop alone.
            TimeManager.Instance.SetTimeStop(true);
            Type("wait 30");
            Assert.Equal(doorY, door.position.y);
            Assert.Equal(liftY, lift.position.y);

            TimeManager.Instance.SetTimeStop(false);
            Type("wait 10");
            Assert.True(door.position.y > doorY + 0.5f);
            Assert.True(lift.position.y > liftY + 0.2f);
        }

        [Fact]
        public void ClonePressInTheAirOrWhileAimingDoesNothing()
        {
            Load("clone");
            // Five frames into the jump the player is airborne, so the press is ignored.
            Type("wait 30", "press jump", "wait 5", "press clone");
            Assert.Null(Find("Hologram(Clone)"));
            Assert.Equal(1f, Time.timeScale);
            Assert.False(Ui("TimeStopFX").activeSelf);

            Type("release clone", "release jump", "wait 90", "press clone", "move 1 0", "wait 30", "press clone");
            var hologram = Find("Hologram(Clone)");
            // The second press while aiming is ignored: 30 frames of full input give 2.5 units,
            // and only one hologram exists.
            Assert.InRange(hologram.transform.position.x, 2.3f, 2.7f);
            Assert.Single(UnityEngine.Object.FindObjectsByType<SpriteRenderer>(), r => r.name == "Hologram(Clone)");
            Assert.Equal(0f, Time.timeScale);
        }
    }
}
