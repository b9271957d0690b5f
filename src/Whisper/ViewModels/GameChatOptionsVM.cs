using EngineCommon;
using Microsoft.Win32;
using System;

namespace Whisper.ViewModels
{
    /// <summary>
    /// The capture device for the Whisper engine, kept in the registry.
    /// </summary>
    public sealed class GameChatOptionsVM
    {
        private const string valCaptureDevice = "captureDevice";
        private readonly RegistryKey registryKey;

        public GameChatOptionsVM(iWhisperTranscribe transcribe, RegistryKey registryKey)
        {
            this.registryKey = registryKey;
            captureSources = transcribe.listCaptureDevices();
            string saved = registryKey.GetValue(valCaptureDevice) as string;
            if (Array.IndexOf(captureSources, saved) >= 0)
                selectedCaptureSource = saved;
        }

        public string[] captureSources { get; }

        public string selectedCaptureSource { get; set; }

        /// <summary>
        /// A message for the user, or null when the options are usable.
        /// </summary>
        public string validate()
        {
            if (selectedCaptureSource == null)
                return "Please select a microphone";
            return null;
        }

        /// <summary>
        /// The game chat runs beside a game, so it asks for a low priority.
        /// </summary>
        public GameChatOptions result(bool gameChat)
        {
            return new GameChatOptions { captureDevice = selectedCaptureSource, lowPriority = gameChat };
        }

        public void save()
        {
            if (selectedCaptureSource == null)
                registryKey.deleteValue(valCaptureDevice);
            else
                registryKey.SetValue(valCaptureDevice, selectedCaptureSource);
        }
    }
}
