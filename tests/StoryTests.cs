/*
 * Plays the story, ending and dialogue scenes through the same Play helpers and checks canvas UI,
 * the log, camera priorities, timeline states and the player's position. Tests walk to
 * interactables, open notes, pick up items and step through dialogue with next, navigate and
 * submit input, reading lines and choices from named TextMeshPro objects under Canvas. Some tests
 * call DialogueRunner, DialogueConditionsEvaluator, GameManager and note components directly,
 * building sequences in code with Say and Talk. ReachTheEndingChoice brings three tests to the
 * ending choice by the same route.
 */
using System.Collections.Generic;
using System.Linq;
using DialogueSystem;
using Example;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;
using Zenravo.DialogueSystem;
using Zenravo.DialogueSystem.Effects;
using Zenravo.Puzzles;

namespace Zenravo.Tests
{
    public class StoryTests : Play
    {
        [Fact]
        public void NoteNearbyIsLitOpensLocksMovementAndItsFirstCloseSpeaksOnce()
        {
            Load("story");
            WalkTo(2f);
            // Standing near the note swaps its sprite to the lit one.
            Assert.Equal("note-lit", Find<SpriteRenderer>("Note").sprite.name);
            Type("press interact", "release interact", "wait 20");
            Assert.True(Ui("NotePanel").activeSelf);
            Assert.Equal("Day 3: the clock runs fast.", Text("NoteText"));
            float x = PlayerAt.x;
            // While the note is open, 30 frames of right input must leave the player where it was.
            Type("move 1 0", "wait 30", "move 0 0");
            Assert.Equal(x, PlayerAt.x, 2);

            // Closing the note for the first time starts its dialogue.
            Type("press interact", "release interact", "wait 60");
            Assert.False(Ui("NotePanel").activeSelf);
            Assert.Equal("Fast? Faster than what?", Text("Line"));
            Type("press next", "wait 30");
            Assert.True(Logged("Dialogue ended."));
            // A second open and close must not speak again, so the count of ended dialogues stays
            // at one.
            Type("press interact", "release interact", "wait 20", "press interact", "release interact", "wait 60");
            Assert.False(Ui("DialoguePanel").activeSelf);
            Assert.Equal(1, Count("Dialogue ended."));

            Type("move 1 0");
            // Right input stays on, for at most 600 frames, until the player passes 3.6 and
            // reaches the photo note.
            for (int i = 0; i < 600 && PlayerAt.x < 3.6f; i++) Engine.Frame();
            Type("press interact", "release interact", "wait 20");
            x = PlayerAt.x;
            Type("wait 30", "move 0 0");
            Assert.Equal(x, PlayerAt.x, 2);
            Assert.True(Ui("NotePhoto").activeSelf);
            Assert.Equal("photo", Ui("NotePhoto").GetComponent<UnityEngine.UI.Image>().sprite.name);
            Assert.Equal("On the back: we were happy here.", Text("NoteText"));
        }

        [Fact]
        public void SecondItemDropsTheFirstInFrontOfThePlayer()
        {
            Load("story");
            WalkTo(8f);
            Type("press interact", "release interact", "wait 5");
            Assert.Equal("Brass Key", Text("ItemText"));
            Assert.Null(Find("Key"));
            WalkTo(10f);
            Type("press interact", "release interact", "wait 5");
            Assert.Equal("Old Coin", Text("ItemText"));
            Assert.Null(Find("Coin"));
            // The first item is dropped one unit in front of the player.
            Assert.Equal(PlayerAt.x + 1f, Find("Key").transform.position.x, 2);
        }

        [Fact]
        public void RadioTypesSkipsWrapsChoicesTakesTheRadioAndGivesInputBack()
        {
            Load("story");
            WalkTo(12f);
            Type("press interact", "release interact", "wait 5");
            // After 5 frames the line is only partly shown, between 1 and 9 characters.
            Assert.True(Text("Line").Length > 0 && Text("Line").Length < 10);
            float x = PlayerAt.x;
            Type("move 1 0", "wait 20", "move 0 0");
            Assert.Equal(x, PlayerAt.x, 2);
            // Next skips the typing and shows the whole line at once.
            Type("press next");
            Assert.Equal("...static... is someone there?", Text("Line"));
            Type("press next", "wait 60");
            Assert.Equal("Take me with you?", Text("Line"));
            Assert.Equal(new[] { "Take the radio", "Leave it" }, Choices().Select(c => c.text));
            // The highlighted choice is yellow and the rest are white; navigating down moves the
            // highlight, and navigating up moves it back.
            Assert.Equal(Color.yellow, Choices()[0].color);
            Type("navigate 0 1");
            Assert.Equal(Color.yellow, Choices()[1].color);
            Assert.Equal(Color.white, Choices()[0].color);
            Type("navigate 0 -1");
            Assert.Equal(Color.yellow, Choices()[0].color);
            Type("press submit", "wait 5");
            Assert.Equal("Radio", Text("ItemText"));
            Type("wait 60", "press next", "wait 30");
            Assert.False(Ui("DialoguePanel").activeSelf);
            Type("move 1 0", "wait 20", "move 0 0");
            // Once the dialogue closes, input comes back and the player walks more than 0.5 to the
            // right.
            Assert.True(PlayerAt.x > x + 0.5f);
        }

        [Fact]
        public void LeverLocksInputPlaysTheShotsInOrderThenTalksAndShowsItsNote()
        {
            Load("story");
            var cam = Find<CinemachineCamera>("FinaleCam");
            float doorY = Find("ExitDoor").transform.position.y;
            Type("move 1 0");
            // Right input stays on, for at most 600 frames, until the player reaches the lever at
            // 13.8.
            for (int i = 0; i < 600 && PlayerAt.x < 13.8f; i++) Engine.Frame();
            Type("press interact", "release interact", "wait 5");
            // The finale camera takes priority 100 during the cutscene and drops back to 10
            // afterwards.
            Assert.Equal(100, cam.Priority);
            float x = PlayerAt.x;
            Type("wait 30", "move 0 0", "move 1 0", "wait 30");
            // Input is locked during the cutscene: 30 frames of right input move the player less
            // than 0.2.
            Assert.True(PlayerAt.x < x + 0.2f, $"walked on to {PlayerAt.x} from {x} during the cutscene");
            Type("wait 120");
            Assert.Equal(10, cam.Priority);
            Assert.True(Find("ExitDoor").transform.position.y > doorY + 0.5f);
            Type("wait 60");
            var log = Engine.Log;
            int pan = log.FindIndex(l => l.Contains("Cutscene: the camera pans to the exit"));
            int lights = log.FindIndex(l => l.Contains("Cutscene: the lights come back"));
            Assert.True(pan >= 0 && lights > pan);
            // The PowerRestored sound is the log entry right after the lights shot, so the shots
            // ran in order.
            Assert.Contains("FMOD start event:/SFX/PowerRestored", log[lights + 1]);
            Assert.Equal("The way is open.", Text("Line"));
            Assert.NotNull(Find("LeverNote"));
            Type("press next", "wait 30", "move -1 0", "wait 20", "move 0 0");
            // After the last line, input returns and the player can walk left.
            Assert.True(PlayerAt.x < x - 0.5f);
        }

        [Fact]
        public void FinishingTheRoomSwapsTheZonesAndTheFixChoicePlaysItsTimeline()
        {
            // Finishing the room has raised the final door, played the lab ambience and ending
            // music, and removed the incomplete zone.
            float doorY = ReachTheEndingChoice();
            Assert.True(Logged("FMOD start event:/Ambience/Lab"));
            Assert.True(Find("FinalDoor").transform.position.y > doorY + 3.5f);
            Assert.Null(Find("IncompleteZone"));
            Assert.True(Logged("FMOD start event:/Music/Ending"));
            Assert.Equal(new[] { "Fix the time machine", "Break the cycle" }, Choices().Select(c => c.text));
            // Submitting the first choice plays the fix timeline and leaves the break timeline
            // paused.
            Type("press submit", "wait 5");
            Assert.Equal(PlayState.Playing, Find<PlayableDirector>("EndingFix").state);
            Assert.Equal(PlayState.Paused, Find<PlayableDirector>("EndingBreak").state);
        }

        [Fact]
        public void ClickedChoiceIsTheOneTakenAndAResetAfterCompletionBringsTheFirstZoneBack()
        {
            ReachTheEndingChoice();
            // Clicking the second option with no event data takes it exactly as a submit would.
            Ui("Choices").GetComponentsInChildren<ChoiceOptionUI>()[1].OnPointerClick(null);
            Type("wait 5");
            Assert.Equal(PlayState.Playing, Find<PlayableDirector>("EndingBreak").state);
            Assert.Equal(PlayState.Paused, Find<PlayableDirector>("EndingFix").state);

            // A reset after the room is complete removes the complete zone and restores the
            // incomplete one.
            Find<GameManager>("Progress").OnSubPuzzleReset();
            Assert.Null(Find("CompleteZone"));
            Assert.NotNull(Find("IncompleteZone"));
        }

        [Fact]
        public void EndingTimelineMarkersPlayTheEpilogueThenCloseIt()
        {
            ReachTheEndingChoice();
            // Navigating up from the first choice wraps to the last, Break the cycle.
            Type("navigate 0 -1", "press submit", "wait 30");
            Assert.Equal(PlayState.Playing, Find<PlayableDirector>("EndingBreak").state);
            Assert.False(Ui("DialoguePanel").activeSelf);
            // While the timeline plays, the skip hint shows; 60 frames later a marker opens the
            // epilogue dialogue and hides the hint.
            Assert.True(Ui("SkipHint").activeSelf);
            Type("wait 60");
            Assert.True(Ui("DialoguePanel").activeSelf);
            Assert.False(Ui("SkipHint").activeSelf);
            Assert.StartsWith("Calibrating", Text("Line"));
            // 180 frames later a second marker has closed the dialogue.
            Type("wait 180");
            Assert.False(Ui("DialoguePanel").activeSelf);
        }

        [Fact]
        public void ConditionsCompareTheirValueAndOnlyItemConditionsReadTheInventory()
        {
            Load("story");
            // Each row is a comparison, a value it must accept and one it must reject.
            var compared = new[]
            {
                (ComparisonType.Equal, 0, 1), (ComparisonType.NotEqual, 1, 0), (ComparisonType.Greater, -1, 0),
                (ComparisonType.GreaterOrEqual, 0, 1), (ComparisonType.Less, 1, 0), (ComparisonType.LessOrEqual, 0, -1),
            };
            foreach (var (comparison, holds, fails) in compared)
            {
                // The pairs show an unset flag compares as 0: Greater holds for -1 because 0 > -1,
                // and Less fails for 0.
                Assert.True(Met(ConditionType.FlagSet, comparison, "Brass Key", holds), comparison + " " + holds);
                Assert.False(Met(ConditionType.FlagSet, comparison, "Brass Key", fails), comparison + " " + fails);
            }
            // A null condition list counts as met.
            Assert.True(DialogueConditionsEvaluator.AreConditionsMet(null));
            Assert.False(Met(ConditionType.HasItemInInventory, ComparisonType.Equal, "Brass Key", 1));

            WalkTo(8f);
            Type("press interact", "release interact", "wait 5");
            Assert.True(Met(ConditionType.HasItemInInventory, ComparisonType.Equal, "Brass Key", 1));
            Assert.False(Met(ConditionType.HasItemInInventory, ComparisonType.Equal, "Old Coin", 1));
            // With the key held, only the item condition sees it; a loop-number condition with the
            // same name still fails.
            Assert.False(Met(ConditionType.LoopNumber, ComparisonType.Equal, "Brass Key", 1));
        }

        [Fact]
        public void RadioWithTheKeyKeepsItsKeyLineAndChoiceAndWrapsAndJumpsByIndex()
        {
            Load("story");
            WalkTo(8f);
            Type("press interact", "release interact", "wait 5");
            WalkTo(12f);
            // With the key held, the radio's dialogue gains the key line and a Show the key
            // choice.
            Type("press interact", "release interact", "wait 90", "press next", "wait 90");
            Assert.Equal("That key... it opens the lab.", Text("Line"));
            Type("press next", "wait 60");
            Assert.Equal(new[] { "Take the radio", "Show the key", "Leave it" }, Choices().Select(c => c.text));
            Type("navigate 0 -1", "press submit", "wait 90");
            Assert.Equal("That key... it opens the lab.", Text("Line"));
            Type("press next", "wait 60", "navigate 0 1");
            Assert.Equal(Color.yellow, Choices()[2].color);
            Type("navigate 0 -1");
            Assert.Equal(Color.yellow, Choices()[0].color);
            Type("navigate 0 1", "press submit", "wait 60");
            Assert.Equal("...static...", Text("Line"));
            // The item text still reads Brass Key, so the radio was not taken.
            Assert.Equal("Brass Key", Text("ItemText"));

            // Reopening the radio two frames after the dialogue ends replays its key line.
            Type("press next", "wait 2", "press interact", "release interact", "wait 90");
            Assert.True(Ui("DialoguePanel").activeSelf);
            Type("press next", "wait 90");
            Assert.Equal("That key... it opens the lab.", Text("Line"));
        }

        [Fact]
        public void RunnerJumpsByIndexAndToOtherSequencesKeepingItsObjectAndEndsPastTheLastLine()
        {
            Load("story");
            var pickup = new List<DialogueEffect> { ScriptableObject.CreateInstance<PickupItemEffect>() };
            // The only condition on line D asks for a Radio the player never picks up.
            var carriesRadio = new List<DialogueCondition> { new DialogueCondition { type = ConditionType.HasItemInInventory, flagName = "Radio", value = 1 } };
            // C picks up the object the runner was started with; D is skipped because its
            // condition fails.
            var last = Talk(Say("C", effects: pickup), Say("D", conditions: carriesRadio));
            // The choice jumps to sequence last with index -1, and C is the line shown after it.
            var go = new DialogueChoice { text = "Go", jumpToSequence = last, jumpToLineIndex = -1 };
            var other = Talk(Say("B", choices: new List<DialogueChoice> { go }));
            // A0 jumps to index 2, skipping A1; A2 then continues into sequence other.
            var first = Talk(Say("A0", jump: 2), Say("A1"), Say("A2", next: other));
            // The coin passed here is still the runner's object two sequences later, so C's effect
            // picks it up.
            DialogueRunner.Instance.StartSequence(first, Find("Coin"));
            Type("wait 30");
            Assert.Equal("A0", Text("Line"));
            Type("press next", "wait 30");
            Assert.Equal("A2", Text("Line"));
            Type("press next", "wait 30");
            Assert.Equal("B", Text("Line"));
            Assert.Equal("Go", Choices().Single().text);
            Type("press submit", "wait 30");
            Assert.Equal("C", Text("Line"));
            Type("press next", "wait 30");
            Assert.Equal("Old Coin", Text("ItemText"));
            // With D skipped, the runner ends once, after C.
            Assert.Equal(1, Count("Dialogue ended."));

            // A jump to index 9, past the last line, ends the dialogue and closes the panel.
            DialogueRunner.Instance.StartSequence(Talk(Say("E", jump: 9)));
            Type("wait 30", "press next", "wait 30");
            Assert.Equal(2, Count("Dialogue ended."));
            Assert.False(Ui("DialoguePanel").activeSelf);
        }

        [Fact]
        public void NotesRunTheirFirstCloseActionsOnceAndStoryNotesTakeTheProgressWhenFirstRead()
        {
            Load("story");
            var memo = Build.Add<NoteItem>(Build.Interactable("Memo", 30f, 0.5f, null, Color.white),
                "_firstTimeSequence", Find<RoomCompletionSequence>("Finale"));
            // Marking the memo read twice runs its first-time sequence only once.
            memo.MarkAsRead();
            memo.MarkAsRead();
            Type("wait 240", "press next", "wait 30");
            Assert.Equal(1, Count("Cutscene: the camera pans to the exit"));

            var page = Build.Add<ProgressiveStoryNote>(Build.Interactable("Page", 32f, 0.5f, null, Color.white));
            Assert.Equal("The lab was quiet when I woke.", page.NoteContent);
            // The first read of a story note speaks a line.
            page.MarkAsRead();
            Type("wait 90");
            Assert.Equal("I should find out what happened here.", Text("Line"));
            Type("press next", "wait 30");
            foreach (float x in new[] { -2f, -4f })
            {
                WalkTo(x);
                Type("press interact", "release interact", "wait 5");
            }
            // Interacting at -2 and -4 raises progress to 2 of 2; the page keeps its first text,
            // and reading it again speaks nothing.
            Assert.True(Logged("Progress increased to: 2/2"));
            Assert.Equal("The lab was quiet when I woke.", page.NoteContent);
            page.MarkAsRead();
            Type("wait 60");
            Assert.False(Ui("DialoguePanel").activeSelf);

            WalkTo(6f);
            Type("press interact", "release interact", "wait 20");
            Assert.Equal("The generator hums again.", Text("NoteText"));
        }

        /// <summary>Solves the ending room's switch and walks into the completion zone; returns the door's closed height.</summary>
        private static float ReachTheEndingChoice()
        {
            Load("ending");
            float doorY = Find("FinalDoor").transform.position.y;
            Type("wait 1");
            Assert.Null(Find("CompleteZone"));
            // The switch at x 2 is used, and 120 frames later the complete zone exists; the player
            // then walks right for 40 frames into it.
            WalkTo(2f);
            Type("press interact", "release interact", "wait 120");
            Assert.NotNull(Find("CompleteZone"));
            Type("move 1 0", "wait 40", "move 0 0", "wait 60");
            return doorY;
        }

        /// <summary>
        /// Wraps a single condition in a list so that one condition is evaluated on its own.
        /// </summary>
        private static bool Met(ConditionType type, ComparisonType comparison, string name, int value) =>
            DialogueConditionsEvaluator.AreConditionsMet(new List<DialogueCondition>
            {
                new DialogueCondition { type = type, comparison = comparison, flagName = name, value = value },
            });

        /// <summary>
        /// jump defaults to -1, which the runner test treats as no jump by index.
        /// </summary>
        private static DialogueLine Say(string text, int jump = -1, DialogueSequence next = null, List<DialogueCondition> conditions = null,
            List<DialogueEffect> effects = null, List<DialogueChoice> choices = null) =>
            new DialogueLine { text = text, jumpToLineIndex = jump, jumpToSequence = next, conditions = conditions, effects = effects, choices = choices };

        private static DialogueSequence Talk(params DialogueLine[] lines)
        {
            // Sequences are created as ScriptableObject instances, holding a copy of the given
            // lines as a list.
            var sequence = ScriptableObject.CreateInstance<DialogueSequence>();
            sequence.lines = lines.ToList();
            return sequence;
        }

        private static GameObject Ui(string name) =>
            Find("Canvas").GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;

        private static string Text(string name) => Ui(name).GetComponent<TextMeshProUGUI>().text;

        private static List<TextMeshProUGUI> Choices() =>
            Ui("Choices").GetComponentsInChildren<TextMeshProUGUI>().ToList();
    }
}
