using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectLight.Tests
{
    // Each test runs alone, in a new temporary folder (the game writes its saves in the working folder), on a reset engine.
    public abstract class GameTest : IDisposable
    {
        private readonly string m_OldFolder = Directory.GetCurrentDirectory();
        protected readonly string Folder = Directory.CreateTempSubdirectory("projectlight").FullName;

        protected GameTest()
        {
            Directory.SetCurrentDirectory(Folder);
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
            Directory.SetCurrentDirectory(m_OldFolder);
            Directory.Delete(Folder, true);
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
