/*
 * Holds the main window and the per-user settings key, and builds each setup screen's view model
 * from them. The capture screen is chosen by engine type. Raw input for hotkey editing always
 * comes from the main window, and Dispose closes the registry key the screens were given.
 */
using EngineCommon;
using Microsoft.Win32;
using RawInput;
using Speech2Text;
using System;
using System.Windows;

namespace GameChat.ViewModels
{
    /// <summary>
    /// Makes the view models of the setup screens; the main window is where the hotkey editor takes keys.
    /// </summary>
    internal sealed class MainWindowVM : iRawHotkeyWindow, IDisposable
    {
        public Window window { get; }

        public RegistryKey registryKey { get; }

        public MainWindowVM(MainWindow window)
        {
            this.window = window;
            // CreateSubKey opens the key with write access, creating it when it does not exist
            // yet.
            registryKey = Registry.CurrentUser.CreateSubKey(@"Software\GameChat");
        }

        public ModelConfigVM modelConfig() => new ModelConfigVM(registryKey);

        public CaptureConfigBase captureConfig(TranscribeEngine transcribe)
        {
            // Any engine that is not Voxtral gets the Whisper capture screen.
            if (transcribe.isVoxtral)
                return new VoxtralCaptureConfigVM(this, transcribe);
            return new CaptureConfigVM(this, transcribe);
        }

        public GameChatConfigVM chatConfig() => new GameChatConfigVM(this, new GameChatConfig(registryKey));

        iRawInput iRawHotkeyWindow.createRawInput(iRawInputCallback callback)
        {
            return RawInputFactory.setupRawInput(window, callback);
        }

        public void Dispose()
        {
            registryKey.Dispose();
        }
    }
}
