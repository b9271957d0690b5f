/*
 * View model for the game chat settings page. It holds a hotkey editor and two scale values, and
 * reports the outcome through a task. Next validates the hotkey, saves the settings to the
 * registry and completes the task with them. Back completes it with null, and Cancel cancels it.
 * Dispose releases the task registration and the hotkey editor but does not complete the task.
 */
using EngineCommon.ViewModels;
using RawInput.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace GameChat.ViewModels
{
    public sealed class GameChatConfigVM : IDisposable
    {
        private readonly MainWindowVM owner;
        private readonly TaskCompletionSource<GameChatConfig?> tcsResult;
        private readonly IDisposable taskReg;

        public HotkeyEditorVM hotkey { get; }

        private Window window => owner.window;

        /// <summary>
        /// A task that produces the config once the view is closed.
        /// </summary>
        internal Task<GameChatConfig?> task => tcsResult.Task;

        internal GameChatConfigVM(MainWindowVM owner, in GameChatConfig config)
        {
            this.owner = owner;
            this.hotkey = new HotkeyEditorVM(config.hotkey, owner);
            tcsResult = new TaskCompletionSource<GameChatConfig?>();
            indicatorScale = config.indicatorScale;
            outputTextScale = config.outputTextScale;
            taskReg = PendingTask.register(tcsResult);
        }

        public sbyte indicatorScale { get; set; }
        public sbyte outputTextScale { get; set; }

        /// <summary>
        /// The delivery method is always Clipboard here, whatever method the loaded settings had.
        /// </summary>
        private GameChatConfig currentConfig => new GameChatConfig(
                hotkey.result(), eDeliveryMethod.Clipboard, indicatorScale, outputTextScale);

        /// <summary>
        /// Cancel
        /// </summary>
        internal void actCancel()
        {
            tcsResult.TrySetCanceled();
        }

        /// <summary>
        /// Back
        /// </summary>
        internal void actBack()
        {
            tcsResult.TrySetResult(null);
        }

        /// <summary>
        /// Next
        /// </summary>
        internal void actNext()
        {
            try
            {
                // If validation fails, the message is shown and the task stays pending, so the
                // user can correct the hotkey and try again.
                hotkey.validateHotkey(this.window);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this.window, ex.Message, "Invalid hotkey", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var result = currentConfig;
            // The settings are written to the registry before the task completes.
            result.save(owner.registryKey);

            tcsResult.TrySetResult(result);
        }

        public void Dispose()
        {
            taskReg.Dispose();
            hotkey.Dispose();
        }
    }
}
