using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// One world per process: each test starts from a clean stand-in world, fresh static state of
    /// the game and its own temporary persistentDataPath.
    /// </summary>
    public static class World
    {
        public static readonly Assembly GameAssembly = typeof(game.GameController).Assembly;

        /// <summary>
        /// The game's log since the world started.
        /// </summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>
        /// A clean world (a release build unless debugBuild); with start, the managers come up as
        /// the player's start runs them.
        /// </summary>
        public static string Start(bool start = true, string platform = "Android", bool debugBuild = false)
        {
            Environment.SetEnvironmentVariable("GAME_PLATFORM", platform);
            string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Host.Reset(dataPath);
            Host.DebugBuild = debugBuild;
            ResetStatics();
            Log.Clear();
            Application.logMessageReceived += (condition, stackTrace, type) => Log.Add(type + ": " + condition);
            if (start)
            {
                Host.RunInitializers(GameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            }
            return dataPath;
        }

        /// <summary>
        /// Sets every static field of the game to its initial value again.
        /// </summary>
        static void ResetStatics()
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var type in GameAssembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (var field in type.GetFields(flags).Where(f => !f.IsLiteral && !f.IsInitOnly))
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
                if (type.TypeInitializer != null)
                {
                    // Reflection runs a type initializer only once; a call from IL runs it again.
                    var rerun = new DynamicMethod("Rerun", null, Type.EmptyTypes, type.Module, true);
                    var il = rerun.GetILGenerator();
                    il.Emit(OpCodes.Call, type.TypeInitializer);
                    il.Emit(OpCodes.Ret);
                    rerun.Invoke(null, null);
                }
            }
        }
    }
}
