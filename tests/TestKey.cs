using Microsoft.Win32;
using System;
using Xunit;

// PendingTask is one list for the whole program, so tests must not cancel each other's screens.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameChat.Tests
{
    /// <summary>
    /// A fresh registry key under HKCU, deleted on Dispose.
    /// </summary>
    sealed class TestKey : IDisposable
    {
        readonly string path = @"Software\GameChat.Tests\" + Guid.NewGuid().ToString("N");

        public TestKey()
        {
            key = Registry.CurrentUser.CreateSubKey(path);
        }

        public RegistryKey key { get; }

        public void Dispose()
        {
            key.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
        }
    }
}
