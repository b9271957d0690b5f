/*
 * Tests the model picker and the registry of pending screens. The file's extension picks the
 * engine: .gguf loads Voxtral and .bin loads Whisper. A model that loads is remembered in the
 * registry for the next picker. A missing file throws, leaves the picker's task pending and is not
 * remembered. The last test checks that cancel reaches only the screens still registered.
 */
using EngineCommon.ViewModels;
using Speech2Text;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace GameChat.Tests
{
    public class ModelTests
    {
        [Theory]
        [InlineData("model.bin", false)]
        [InlineData("model.gguf", true)]
        public async Task chosenModelLoadsItsEngineAndIsRemembered(string name, bool voxtral)
        {
            using var test = new TestKey();
            // The GUID prefix keeps the name unique while the ending chooses the engine; the file
            // is left empty.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + name);
            File.WriteAllBytes(path, new byte[0]);
            try
            {
                using (var picker = new ModelConfigVM(test.key))
                {
                    Assert.False(picker.hasLastModel);
                    await picker.load(path);
                    // picker.task completes with the loaded engine, which is disposed when this
                    // block ends.
                    using var engine = await picker.task;
                    Assert.Equal(voxtral, engine.isVoxtral);
                    Assert.Equal(!voxtral, engine.isWhisper);
                }
                // A second picker on the same key sees the first one's choice and reports it by
                // file name.
                using var next = new ModelConfigVM(test.key);
                Assert.True(next.hasLastModel);
                Assert.Equal(Path.GetFileName(path), next.lastModelName);
                using var last = await next.loadLastModel();
                Assert.Equal(voxtral, last.isVoxtral);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task missingModelThrowsAndIsNotRemembered()
        {
            using var test = new TestKey();
            using var picker = new ModelConfigVM(test.key);
            await Assert.ThrowsAsync<FileNotFoundException>(() => picker.load(Path.Combine(Path.GetTempPath(), "missing.bin")));
            // The failed load leaves the task pending instead of faulting it.
            Assert.False(picker.task.IsCompleted);
            Assert.False(picker.hasLastModel);
        }

        [Fact]
        public void closingCancelsTheRegisteredScreensOnly()
        {
            var open = new TaskCompletionSource<int>();
            var closed = new TaskCompletionSource<int>();
            using (PendingTask.register(open))
            {
                // Registering and disposing at once unregisters the task, so cancel leaves it
                // untouched.
                PendingTask.register(closed).Dispose();
                // cancel runs while open is still registered, inside the using.
                PendingTask.cancel();
            }
            Assert.True(open.Task.IsCanceled);
            Assert.False(closed.Task.IsCompleted);
        }
    }
}
