using UnityEngine;
using Xunit;
using Zenravo.Puzzles;

namespace Zenravo.Tests
{
    public class PuzzleTests : Play
    {
        [Fact]
        public void ButtonsPressedInOrderOpenTheDoorWithItsCueLit()
        {
            Load("buttons");
            float closedY = Find("Door").transform.position.y;
            foreach (float x in new[] { 4f, 2f, 6f })
            {
                WalkTo(x);
                Type("press interact", "release interact", "wait 10");
            }
            Type("wait 120");
            Assert.True(Find("Door").transform.position.y > closedY + 3.5f);
            Assert.Equal(Color.green, Find("Cue(Clone)").GetComponent<SpriteRenderer>().color);
            Assert.False(Find("Dots").transform.GetChild(0).gameObject.activeSelf);
        }
    }
}
