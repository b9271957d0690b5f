/*
 * Tests the chat setup: the hotkey editor fed with fake raw input, GameChatConfig saved to and
 * loaded from a fresh registry key, clamping of stored scale values, and the indicator scale
 * multipliers. KeyboardWindow stands in for the raw input window. It keeps the callback the editor
 * registers, so the tests can push key messages straight into it.
 */
using EngineCommon;
using GameChat.ViewModels;
using RawInput;
using RawInput.ViewModels;
using System;
using Xunit;

namespace GameChat.Tests
{
    public class ChatSetupTests
    {
        sealed class KeyboardWindow : iRawHotkeyWindow, iRawInput
        {
            public iRawInputCallback callback;

            public iRawInput createRawInput(iRawInputCallback callback)
            {
                this.callback = callback;
                return this;
            }

            public void setHotkey(RawInputHotkey hotkey) { }

            public void Dispose() { }
        }

        /// <summary>
        /// Starts the editor on a default of key 0x91 with no device and puts it in capture mode.
        /// It then replays the messages in order and returns what the editor ends with.
        /// </summary>
        static RawInputHotkey capture(params RawInputMessage[] keys)
        {
            var keyboard = new KeyboardWindow();
            // The editor is disposed when the method returns, after result() has been read.
            using var editor = new HotkeyEditorVM(new RawInputHotkey(0x91, null), keyboard);
            editor.capture();
            foreach (var key in keys)
                keyboard.callback.message(key);
            return (RawInputHotkey)editor.result();
        }

        [Fact]
        public void hotkeyEditorTakesTheNextKeyDownWithItsKeyboard()
        {
            // Only the first key-down is taken: 0x70 from keyboard 2 wins over the later 0x71, and
            // its device is kept.
            var hotkey = capture(new RawInputMessage("keyboard 2", 0x70, true), new RawInputMessage("keyboard 1", 0x71, true));
            Assert.Equal(0x70, hotkey.vkey);
            Assert.Equal("keyboard 2", hotkey.device);

            // A key-up alone captures nothing, so the default 0x91 with no device remains.
            hotkey = capture(new RawInputMessage("keyboard 2", 0x70, false));
            Assert.Equal(0x91, hotkey.vkey);
            Assert.Null(hotkey.device);
        }

        [Fact]
        public void chatSetupIsSavedAndLoaded()
        {
            using var test = new TestKey();
            var hotkey = capture(new RawInputMessage("keyboard 2", 0x70, true));
            // An output text scale of 0 is not written, as the null read below shows, yet it loads
            // back as 0.
            new GameChatConfig(hotkey, eDeliveryMethod.Clipboard, -3, 0).save(test.key);
            Assert.Null(test.key.GetValue("outputTextScale"));

            var loaded = new GameChatConfig(test.key);
            var loadedHotkey = (RawInputHotkey)loaded.hotkey;
            Assert.Equal(0x70, loadedHotkey.vkey);
            Assert.Equal("keyboard 2", loadedHotkey.device);
            Assert.Equal(-3, loaded.indicatorScale);
            Assert.Equal(0, loaded.outputTextScale);
        }

        [Fact]
        public void missingChatSetupGivesTheDefaults()
        {
            using var test = new TestKey();
            var loaded = new GameChatConfig(test.key);
            var hotkey = (RawInputHotkey)loaded.hotkey;
            Assert.Equal(0x91, hotkey.vkey);
            Assert.Null(hotkey.device);
            Assert.Equal(eDeliveryMethod.Clipboard, loaded.method);
            Assert.Equal(0, loaded.indicatorScale);
        }

        [Fact]
        public void storedValuesOutOfRange()
        {
            using var test = new TestKey();
            // Out-of-range values are clamped on load: 9 down to 4, and -4 up to -3.
            test.key.setDword("indicatorScale", 9);
            test.key.setDword("outputTextScale", -4);
            var loaded = new GameChatConfig(test.key);
            Assert.Equal(4, loaded.indicatorScale);
            Assert.Equal(-3, loaded.outputTextScale);

            // 256 does not fit the byte-based eDeliveryMethod, so loading throws OverflowException
            // instead of clamping.
            test.key.setDword("method", 256);
            Assert.Throws<OverflowException>(() => new GameChatConfig(test.key));
        }

        [Fact]
        public void sizeStepsAreCoarserUpwardAndClamped()
        {
            // Each step above 0 adds 0.25, up to 2.0 at step 4; each step below takes off 0.125,
            // down to 0.625 at step -3; steps past these ends are clamped.
            Assert.Equal(1.0, IndicatorScale.multiplier(0));
            Assert.Equal(1.5, IndicatorScale.multiplier(2));
            Assert.Equal(0.75, IndicatorScale.multiplier(-2));
            Assert.Equal(2.0, IndicatorScale.multiplier(9));
            Assert.Equal(0.625, IndicatorScale.multiplier(-4));
        }
    }
}
