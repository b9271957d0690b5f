/*
 * Immutable game chat settings (hotkey, delivery method and two scale steps) that can be built
 * directly or loaded from and saved to a registry key. A scale of 0 is stored as a missing value.
 */
using EngineCommon;
using Microsoft.Win32;
using RawInput;

namespace GameChat.ViewModels
{
    internal readonly struct GameChatConfig
    {
        public readonly Whisper.Hotkey hotkey;
        public readonly eDeliveryMethod method;
        public readonly sbyte indicatorScale;
        public readonly sbyte outputTextScale;

        public GameChatConfig(Whisper.Hotkey hotkey, eDeliveryMethod method, sbyte indicatorScale, sbyte outputTextScale)
        {
            this.hotkey = hotkey;
            this.method = method;
            this.indicatorScale = indicatorScale;
            this.outputTextScale = outputTextScale;
        }

        public GameChatConfig(RegistryKey key)
        {
            this.hotkey = RawInputHotkey.loadOrDefault(key);
            // A missing value becomes method 0, and the checked cast throws OverflowException for
            // stored values outside 0 to 255.
            this.method = (eDeliveryMethod)checked((byte)(key.getDword("method") ?? default));
            this.indicatorScale = loadScaling(key, "indicatorScale");
            this.outputTextScale = loadScaling(key, "outputTextScale");
        }

        /// <summary>
        /// A missing value reads as 0. A stored value is clamped by IndicatorScale.clampScaling,
        /// then narrowed with a checked cast that throws if the clamped value does not fit an
        /// sbyte.
        /// </summary>
        private static sbyte loadScaling(RegistryKey key, string name)
        {
            int? discrete = key.getDword(name);
            if (discrete.HasValue)
                return checked((sbyte)IndicatorScale.clampScaling(discrete.Value));
            else
                return 0;
        }

        private static void saveScaling(RegistryKey key, string name, sbyte val)
        {
            // Zero is deleted rather than written, and loadScaling maps a missing value back to 0,
            // so the round trip keeps the same value.
            if (val == 0)
                key.deleteValue(name);
            else
                key.setDword(name, val);
        }

        public void save(RegistryKey key)
        {
            this.hotkey.save(key);
            key.setDword("method", (int)method);
            saveScaling(key, "indicatorScale", indicatorScale);
            saveScaling(key, "outputTextScale", outputTextScale);
        }
    }
}
