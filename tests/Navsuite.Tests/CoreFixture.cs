/*
 * Starts the core once for every test class in the "Core" collection and stops it when the
 * collection finishes. The NAVSUITE_DATA environment variable points the core at a new temporary
 * folder, which is deleted afterwards.
 */
using System;
using System.IO;
using Xunit;
using Torrimex.Navsuite.Core;

namespace Navsuite.Tests
{
    /// <summary>
    /// Starts the core once, as the program does, on a fresh data folder.
    /// </summary>
    public class CoreFixture : IDisposable
    {
        public static readonly string DataFolder =
            Path.Combine(Path.GetTempPath(), "navsuite-tests-" + Guid.NewGuid().ToString("N"));

        public CoreFixture()
        {
            Directory.CreateDirectory(DataFolder);
            // Set before Program.Start, so the core picks up this folder when it starts.
            Environment.SetEnvironmentVariable("NAVSUITE_DATA", DataFolder);
            Program.Start();
        }

        public void Dispose()
        {
            Program.Stop();
            Directory.Delete(DataFolder, true);
        }
    }

    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
