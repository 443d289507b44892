/*
 * Checks the player's movement features in example rooms by typing input and stepping
 * Engine.Frame: walking, facing, buffered and variable-height jumps, crate dragging, chain
 * swinging, camera zones and the stack box. Results are read from Rigidbody2D state, component
 * flags, camera priorities and Engine.Log. Peak, LedgeWithCrateAt and DragRightUntilDropped bundle
 * steps that repeat. LedgeWithCrateAt loads the start room before reshaping it, so one case can
 * call it twice and get a fresh room each time.
 */
using Unity.Cinemachine;
using UnityEngine;
using Xunit;
using Zenravo.Core;
using Zenravo.Player;

namespace Zenravo.Tests
{
    public class MovementTests : Play
    {
        /// <summary>
        /// Looked up again on every access, so it keeps working after a later Load replaces the
        /// room.
        /// </summary>
        private static Rigidbody2D Body => Find<Rigidbody2D>("Player");

        /// <summary>Runs frames and returns the highest the player's feet reached.</summary>
        private static float Peak(int frames)
        {
            // Starts from the current height, so a run without a jump returns about the starting
            // y.
            float top = PlayerAt.y;
            for (int i = 0; i < frames; i++)
            {
                Engine.Frame();
                top = Mathf.Max(top, PlayerAt.y);
            }
            return top;
        }

        /// <summary>The start room with its floor ending at x 3.5 and the crate moved to x.</summary>
        private static Rigidbody2D LedgeWithCrateAt(float x)
        {
            Load("start");
            var ground = Find("Ground");
            // A ground centred at -1.25 with width 9.5 spans x -6 to 3.5, which makes a ledge edge
            // at x 3.5.
            ground.transform.position = new Vector3(-1.25f, -0.5f, 0f);
            ground.GetComponent<BoxCollider2D>().size = new Vector2(9.5f, 1f);
            var crate = Find<Rigidbody2D>("Crate");
            crate.position = new Vector2(x, 0.5f);
            return crate;
        }

        private static void DragRightUntilDropped()
        {
            // Dragging must start on the press. The loop then pulls right for at most 120 frames,
            // and the final assert shows the drag really ended rather than the frame limit running
            // out.
            var movement = Find<PlayerMovement>("Player");
            Type("press interact");
            Assert.True(movement.IsDragging);
            Type("move 1 0");
            for (int i = 0; i < 120 && movement.IsDragging; i++) Engine.Frame();
            Type("move 0 0");
            Assert.False(movement.IsDragging);
        }

        [Fact]
        public void PlayerWalksAtItsSpeedFacesTheInputAndJumpsLowerOnAShortPress()
        {
            Load("start");
            // Thirty frames of left input must reach a velocity of -6 and flip localScale.x to -1.
            // Two frames of right input then turn the player back.
            Type("wait 10", "move -1 0", "wait 30");
            Assert.Equal(-6f, Body.linearVelocity.x, 1);
            Assert.Equal(-1f, Find("Player").transform.localScale.x);
            Type("move 1 0", "wait 2");
            Assert.Equal(1f, Find("Player").transform.localScale.x);
            Type("move 0 0", "wait 30");
            // The landing-sound count is taken here so the three jumps below can be checked as
            // exactly three more lands.
            int lands = Count("FMOD start event:/SFX/Land");

            Type("press jump");
            float held = Peak(40);
            // Waits until the player falls back to y 0.8 or below, then presses jump in the air.
            // Velocity is still negative two frames later, which shows the press is held until
            // landing.
            for (int i = 0; i < 120 && PlayerAt.y > 0.8f; i++) Engine.Frame();
            Type("release jump", "press jump", "wait 2");
            Assert.True(Body.linearVelocity.y < 0f, "a jump pressed in the air waits for the ground");
            float buffered = Peak(80);
            // A 4-frame press must peak at least 1 unit lower than the fully held jump.
            Type("release jump", "press jump", "wait 4", "release jump");
            float shortPress = Peak(80);

            Assert.True(held > 2f, $"held jump {held}");
            Assert.True(buffered > 2f, $"buffered jump {buffered}");
            Assert.True(shortPress < held - 1f, $"short {shortPress} held {held}");
            Assert.Equal(lands + 3, Count("FMOD start event:/SFX/Land"));
        }

        [Fact]
        public void JumpPressedTooLongBeforeLandingExpires()
        {
            Load("start");
            // The second press is made in the air and held for 60 frames. The player must end at y
            // 0 and not rise, so a press held that long before landing is dropped.
            Type("wait 10", "press jump", "wait 30", "release jump", "press jump", "wait 60");
            Assert.Equal(0f, PlayerAt.y, 1);
            Assert.True(Peak(40) < 0.05f, "the held press expired in the air and does not jump on landing");
        }

        [Fact]
        public void HeldInteractDragsTheCrateAtPushSpeedWithFacingFrozen()
        {
            Load("start");
            var crate = Find<Rigidbody2D>("Crate");
            // While dragging, the crate moves at 3 units per second both ways and facing stays at
            // +1 even when walking left. The crate-to-player gap matches to two decimals, so they
            // move as one.
            Type("move 1 0", "wait 40", "press interact", "wait 40");
            Assert.Equal(3f, crate.linearVelocity.x, 1);
            float gap = crate.position.x - PlayerAt.x;

            Type("move -1 0", "wait 40");
            Assert.Equal(1f, Find("Player").transform.localScale.x);
            Assert.Equal(-3f, crate.linearVelocity.x, 1);
            Assert.Equal(gap, crate.position.x - PlayerAt.x, 2);

            // Release must clear dragging, disable the FixedJoint2D, turn the player to face left
            // and restore the walk speed above 5.
            Type("release interact", "wait 20");
            Assert.False(Find<PlayerMovement>("Player").IsDragging);
            Assert.False(Find<FixedJoint2D>("Player").enabled);
            Assert.Equal(-1f, Find("Player").transform.localScale.x);
            Assert.True(Body.linearVelocity.x < -5f, "walks off at full speed");
        }

        [Fact]
        public void DragIsDroppedWhenTheCrateOrThePlayerLeavesTheGround()
        {
            // Crate at x 3, near the edge at 3.5: dragging right pushes it past 3.9, where the
            // drag drops while the player stays grounded, and 30 frames later the crate has fallen
            // below 0.
            var crate = LedgeWithCrateAt(3f);
            WalkTo(1.8f);
            DragRightUntilDropped();
            Assert.True(Find<PlayerMovement>("Player").IsGrounded, "the player is still on the ledge");
            Assert.True(crate.position.x > 3.9f, $"crate at {crate.position.x}");
            Type("wait 30");
            Assert.True(crate.position.y < 0f, "the released crate falls off the ledge");

            // Crate at x -1.5 is pulled right until the player walks off the ledge. The crate
            // stays at y 0.5 and short of the edge.
            crate = LedgeWithCrateAt(-1.5f);
            WalkTo(-0.5f);
            DragRightUntilDropped();
            Assert.False(Find<PlayerMovement>("Player").IsGrounded, "the player walked off the ledge");
            Assert.Equal(0.5f, crate.position.y, 2);
            Assert.True(crate.position.x < 3.5f, $"crate at {crate.position.x}");
        }

        [Fact]
        public void JumpIntoTheChainHangSwingClimbAndLaunchOff()
        {
            Load("chain");
            var swing = Find<AgentChainSwing>("Player");
            WalkTo(4f);
            // A jump from x 4 is expected to catch Link5, the end that climbing down stops at, and
            // to hang about 1.2 from it.
            Type("press jump", "wait 30", "release jump");
            Assert.True(swing.IsSwinging);
            var hinge = Find<HingeJoint2D>("Player");
            Assert.Equal("Link5", hinge.connectedBody.name);
            Assert.Equal(1.2f, Vector2.Distance(PlayerAt, Find("Link5").transform.position), 1);

            Type("move 1 0", "wait 10");
            Assert.True(Body.linearVelocity.x > 3f, $"swing {Body.linearVelocity}");
            // Two frames of up input move the hinge one link up, to Link4.
            Type("move 0 1", "wait 2");
            Assert.Equal("Link4", hinge.connectedBody.name);

            Type("move 1 0", "press jump");
            // The jump sets the launch velocity in the same frame: the input direction (1, 1)
            // normalised and scaled to 15, which is about 10.6 on each axis.
            Assert.Equal(new Vector2(1f, 1f).normalized * 15f, Body.linearVelocity);
            Type("wait 1");
            Assert.False(swing.IsSwinging);
            // One frame later the HingeJoint2D is removed, not just disabled, and most of the
            // launch speed remains.
            Assert.Null(Find("Player").GetComponent<HingeJoint2D>());
            Assert.True(Body.linearVelocity.x > 9f && Body.linearVelocity.y > 9f, $"launch {Body.linearVelocity}");
        }

        [Fact]
        public void ChainClimbStopsAtItsEndsAndRegrabWaitsForTheCooldown()
        {
            Load("chain");
            var swing = Find<AgentChainSwing>("Player");
            WalkTo(4f);
            // Climbing up for 120 frames stops at Link0 and climbing down for 150 frames stops at
            // Link5, so climbing is clamped at both ends of the chain.
            Type("press jump", "wait 30", "release jump", "move 0 1", "wait 120");
            Assert.Equal("Link0", Find<HingeJoint2D>("Player").connectedBody.name);
            Type("move 0 -1", "wait 150");
            Assert.Equal("Link5", Find<HingeJoint2D>("Player").connectedBody.name);

            Type("move 0 0", "wait 60", "press jump", "release jump");
            bool passedLinks = false;
            // For 0.45 s of game time after jumping off, the player must not grab, even though the
            // hand crosses the chain's height band of 4 to 6. The hand is taken as 1.2 above
            // PlayerAt. After that time the player must grab again within 300 frames.
            for (float start = Time.time; Time.time < start + 0.45f; Engine.Frame())
            {
                Assert.False(swing.IsSwinging);
                passedLinks |= PlayerAt.y + 1.2f > 4f && PlayerAt.y + 1.2f < 6f;
            }
            Assert.True(passedLinks, "the hand crossed the chain during the cooldown");
            for (int i = 0; i < 300 && !swing.IsSwinging; i++) Engine.Frame();
            Assert.True(swing.IsSwinging, "grabs the chain again when falling back after the cooldown");
        }

        [Fact]
        public void EnteringACameraZoneGivesItsCameraPriorityAndTheOthersDrop()
        {
            Load("start");
            var west = Find<CinemachineCamera>("WestZoneCam");
            var start = Find<CinemachineCamera>("StartZoneCam");
            var player = Find("Player").transform;
            Type("wait 2");
            // The active zone's camera has priority 20 and follows the player. Entering the west
            // zone swaps the priorities to 20 and 10 and clears Follow on the camera that drops,
            // and walking back swaps them again.
            Assert.Equal(20, start.Priority);
            Assert.Equal(player, start.Follow);

            WalkTo(-4.5f);
            Assert.Equal(20, west.Priority);
            Assert.Equal(player, west.Follow);
            Assert.Equal(10, start.Priority);
            Assert.Null(start.Follow);

            WalkTo(0f);
            Assert.Equal(20, start.Priority);
            Assert.Equal(10, west.Priority);
        }

        [Fact]
        public void WatchShowsTheReplayCameraOnlyWhileAReplayRuns()
        {
            Load("clone");
            var loop = Find<CinemachineCamera>("LoopCameraCam");
            var player = Find("Player").transform;
            // Records a 24-frame run as the clone and then replays it with a clone press. While
            // watch is held, the loop camera follows the clone at priority 20.
            Type("wait 30", "press clone", "move 1 0", "wait 24", "move 0 0", "release clone", "wait 25", "move 1 0", "wait 40", "move 0 0");
            Type("press clone", "release clone", "wait 100", "press watch");
            Assert.Equal(20, loop.Priority);
            Assert.Equal(Find("Clone(Clone)").transform, loop.Follow);

            Type("release watch");
            // On release the loop camera keeps priority 20 but follows the player again.
            Assert.Equal(20, loop.Priority);
            Assert.Equal(player, loop.Follow);

            // After 400 frames the clone object no longer exists, so watch leaves the camera on
            // the player.
            Type("wait 400", "press watch");
            Assert.Null(Find("Clone(Clone)"));
            Assert.Equal(20, loop.Priority);
            Assert.Equal(player, loop.Follow);
        }

        [Fact]
        public void StackBoxStaysOnTheCrateAndResetsWhenItFallsToTheFloor()
        {
            Load("clone");
            var crate = Find("Crate").transform;
            var box = Find("StackBox").transform;
            Vector3 reset = Find("StackReset").transform.position;
            Type("wait 60");
            // After settling, the stack box has logged its landing, has not reset and sits 1 unit
            // above the crate.
            Assert.True(Logged("[StackableBox] Successfully landed"));
            Assert.False(Logged("Resetting"));
            Assert.Equal(crate.position.y + 1f, box.position.y, 1);

            // Pushed while the box on it touches the player, the crate still moves at push speed.
            Type("move -1 0", "wait 40", "move 0 0", "wait 20", "press interact", "move -1 0", "wait 45");
            // Dragging the crate left must still reach a speed beyond -2.5 with the box on it.
            float pushed = crate.GetComponent<Rigidbody2D>().linearVelocity.x;
            Assert.True(pushed < -2.5f, $"crate pushed at {pushed}");
            // Pulling right for 90 frames is expected to bring the box onto the ground, log the
            // reset and move the box to within 0.05 of StackReset within 60 frames.
            Type("move 1 0", "wait 90", "release interact", "move 0 0");
            Assert.True(Logged("[StackableBox] Sensor touched Ground. Resetting parent box."));
            for (int i = 0; i < 60 && Vector3.Distance(box.position, reset) > 0.05f; i++) Engine.Frame();
            Assert.True(Vector3.Distance(box.position, reset) <= 0.05f, $"box at {box.position}, reset point {reset}");
        }

        [Fact]
        public void StackBoxIgnoresTheFloorWhileTheWorldIsFrozen()
        {
            Load("clone");
            // A clone press freezes the world. The box moved to y 1 still settles at 0.5, but its
            // contact with the floor logs no reset while frozen.
            Type("wait 30", "press clone", "release clone", "wait 30");
            Assert.True(TimeManager.Instance.IsWorldFrozen);
            var box = Find("StackBox").transform;
            box.position = new Vector3(-5f, 1f, 0f);
            Type("wait 30");
            Assert.False(Logged("Resetting"));
            Assert.Equal(0.5f, box.position.y, 1);
        }
    }
}
