using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenravo.Tests
{
    /// <summary>
    /// Loads one of the example's rooms and plays it with typed input, as the example does.
    /// </summary>
    public abstract class Play
    {
        protected Play()
        {
            Engine.EchoLog = false;
        }

        protected static void Load(string room) => Rooms.Load(room);

        /// <summary>Runs command lines as typed into the example.</summary>
        protected static void Type(params string[] lines)
        {
            foreach (var line in lines) Assert.True(Commands.Execute(line), line);
        }

        protected static GameObject Find(string name) => GameObject.Find(name);
        protected static T Find<T>(string name) => Find(name).GetComponent<T>();
        protected static Vector3 PlayerAt => Find("Player").transform.position;

        /// <summary>Walks the player until its x passes the target, then stops.</summary>
        protected static void WalkTo(float x)
        {
            float dir = Mathf.Sign(x - PlayerAt.x);
            Type($"move {dir} 0");
            for (int i = 0; i < 600 && (x - PlayerAt.x) * dir > 0.05f; i++) Engine.Frame();
            Type("move 0 0", "wait 20");
        }

        protected static bool Logged(string text) => Engine.Log.Any(l => l.Contains(text));
        protected static int Count(string text) => Engine.Log.Count(l => l.Contains(text));
    }
}
