using System;
using System.IO;
using System.Reflection;
using Calsavia.Audio;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectLight.Tests
{
    // Each test runs alone, in a new temporary folder (the game writes its saves in the working folder), on a reset engine.
    public abstract class GameTest : IDisposable
    {
        /// <summary>
        /// Captured before the constructor changes the working folder.
        /// </summary>
        private readonly string m_OldFolder = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new unique folder for each test instance, so saves never carry over.
        /// </summary>
        protected readonly string Folder = Directory.CreateTempSubdirectory("projectlight").FullName;

        protected GameTest()
        {
            Directory.SetCurrentDirectory(Folder);
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
            // Leave the folder first; on Windows a process's current directory cannot be deleted.
            Directory.SetCurrentDirectory(m_OldFolder);
            Directory.Delete(Folder, true);
        }

        // A new game from the menu into the level (slot 0), until the player stands at checkpoint 0; returns the player.
        protected static GameObject NewGame()
        {
            NewRun();
            Keys("wait 100", "Return", "wait 60", "Return", "wait 200");
            return Toolbox.Instance.m_Player;
        }

        // Host.Start for a new run of the game: drops the state and sounds an earlier run kept across scenes.
        protected static void NewRun()
        {
            // The flag is static and survives an earlier run's quit; it is private, so it is
            // cleared by reflection. If the field is renamed, GetField gives null and this throws.
            typeof(AudioManager).GetField("IS_APPLICATION_QUITTING", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // DestroyImmediate, because Unity's Destroy waits for the end of the frame and the old
            // objects would still exist during Host.Start.
            UnityEngine.Object.DestroyImmediate(Toolbox.Instance.gameObject);
            UnityEngine.Object.DestroyImmediate(AudioManager.Instance.gameObject);
            Host.Start();
        }

        // Host commands, one per line as typed at the console host.
        protected static void Keys(params string[] lines)
        {
            // Lines run in order; a wait line runs its frames before the next line starts.
            Array.ForEach(lines, l => Host.Run(l));
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame();
            }
        }
    }
}
