using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CrossRoad;
using CrossRoadExample;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrossRoad.Tests
{
    /// <summary>
    /// Each test starts the game as the example does: the scene built and loaded on a fresh engine
    /// with a fixed seed, the game's static state as at launch.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        readonly StringWriter output = new StringWriter();
        readonly TextWriter console = Console.Out;

        protected GameTest()
        {
            foreach (var type in typeof(GameManager).Assembly.GetTypes().Where(t => !t.Name.Contains('<') && !t.ContainsGenericParameters))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral))
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
                type.TypeInitializer?.Invoke(null, null);
            }
            Console.SetOut(output);
        }

        public void Dispose() => Console.SetOut(console);

        /// <summary>The lines printed since the test began (logs, sounds, plug-in calls).</summary>
        protected string[] Printed => output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);

        protected static void Start(string prefs = null, int seed = 1) => Game.Start(prefs, seed);
        protected static void Wait(float seconds) => Game.Play(seconds);
        protected static void Hold(float seconds) => Game.Play(seconds, true);
        protected static void Click(string typeAndMethod) => Game.Click(typeAndMethod);

        protected static List<Vehicle> Cars(bool player) =>
            Object.FindObjectsOfType<Vehicle>().Where(v => v.isPlayer == player && !v.isDamaged).ToList();

        /// <summary>
        /// Plays as a careful player: green only while no enemy car is in the junction or coming
        /// within 35 units of it, until the condition holds or the time runs out.
        /// </summary>
        protected static void PlaySafely(Func<bool> until, float seconds)
        {
            for (var t = 0f; t < seconds && !until(); t += 0.1f)
            {
                var safe = Cars(false).All(v =>
                    Math.Abs(v.transform.position.x) > 35 || (v.transform.position.x * v.direction.x > 0 && Math.Abs(v.transform.position.x) > 12));
                Game.Play(0.1f, safe);
            }
        }
    }
}
