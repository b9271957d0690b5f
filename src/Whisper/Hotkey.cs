using Microsoft.Win32;
using System;

namespace Whisper
{
    /// <summary>
    /// The key that starts and stops dictation.
    /// </summary>
    public abstract class Hotkey
    {
        public abstract void save(RegistryKey key);

        /// <summary>
        /// Sends the hotkey's presses to the handler until the returned object is disposed.
        /// </summary>
        public abstract IDisposable register(iDictationHotkeyWindow window, iDictationHotkey handler);
    }

    public interface iDictationHotkey
    {
        void handleHotKey();

        void hotkeyDeviceLost();
    }

    public interface iDictationHotkeyWindow
    {
        object window { get; }
    }
}
