/*
 * Tests GameChatOptionsVM against a Whisper model loaded from a temp file and a fresh registry
 * key. It checks that a device must be picked and that a saved device comes back only while the
 * engine still lists it. It also checks that the low priority flag follows the gameChat argument.
 */
using System;
using System.IO;
using Whisper;
using Whisper.ViewModels;
using Xunit;

namespace GameChat.Tests
{
    public class CaptureOptionsTests : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates the file, so the model path exists; Dispose deletes it.
        /// </summary>
        readonly string path = Path.GetTempFileName();
        readonly iWhisperTranscribe whisper;
        readonly TestKey test = new TestKey();

        public CaptureOptionsTests()
        {
            whisper = Library.loadModel(path);
        }

        public void Dispose()
        {
            whisper.Dispose();
            test.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void validateAsksForADevice()
        {
            // A fresh key holds no saved device, so nothing is selected and validate returns a
            // message.
            var options = new GameChatOptionsVM(whisper, test.key);
            Assert.Null(options.selectedCaptureSource);
            Assert.NotNull(options.validate());

            options.selectedCaptureSource = options.captureSources[0];
            Assert.Null(options.validate());
        }

        [Fact]
        public void savedDeviceIsRestoredWhilePresent()
        {
            var options = new GameChatOptionsVM(whisper, test.key);
            options.selectedCaptureSource = options.captureSources[0];
            options.save();
            Assert.Equal(options.captureSources[0], new GameChatOptionsVM(whisper, test.key).selectedCaptureSource);

            // A saved name missing from captureSources is dropped on load, leaving the selection
            // null.
            test.key.SetValue("captureDevice", "unplugged microphone");
            Assert.Null(new GameChatOptionsVM(whisper, test.key).selectedCaptureSource);
        }

        [Fact]
        public void gameChatAsksForLowPriority()
        {
            var options = new GameChatOptionsVM(whisper, test.key);
            options.selectedCaptureSource = options.captureSources[0];
            // true is the game chat case and false the plain session; only the first should ask
            // for low priority.
            GameChatOptions chat = options.result(true);
            GameChatOptions session = options.result(false);
            Assert.True(chat.lowPriority);
            Assert.False(session.lowPriority);
            Assert.Equal(options.captureSources[0], chat.captureDevice);
        }
    }
}
