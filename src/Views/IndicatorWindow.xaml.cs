/*
 * Window that hosts the chat indicator and also serves as the source of raw input hotkeys. create
 * shows the window and waits up to 512 ms for OnSourceInitialized, which runs once the native
 * window exists. If that does not happen in time, it closes the window and throws
 * TimeoutException. Raw input is set up once, on the first request, and its callbacks are passed
 * on to whichever callback was registered last.
 */
using RawInput;
using System;
using System.Threading.Tasks;
using System.Windows;
using Whisper;

namespace GameChat.Views
{
    public partial class IndicatorWindow : Window, iRawHotkeyWindow, iDictationHotkeyWindow, iRawInputCallback, IDisposable
    {
        private TaskCompletionSource<IndicatorWindow> createTask;
        private iRawInput rawInput;
        private iRawInputCallback rawCallback;

        public IndicatorWindow()
        {
            InitializeComponent();
            createTask = new TaskCompletionSource<IndicatorWindow>();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The creation task completes once and is then cleared, so any later source
            // initialization does nothing.
            createTask?.TrySetResult(this);
            createTask = null;
        }

        internal static async Task<IndicatorWindow> create()
        {
            var indicator = new IndicatorWindow();
            var task = indicator.createTask.Task;
            indicator.Show();

            Task delay = Task.Delay(512);
            // WhenAny does not throw, so the code then checks whether the creation task is the one
            // that finished.
            await Task.WhenAny(task, delay);

            if (task.IsCompleted)
                return task.Result;
            else
            {
                indicator.Close();
                throw new TimeoutException("Unable to create chat indicator window");
            }
        }

        // iRawHotkeyWindow
        iRawInput iRawHotkeyWindow.createRawInput(iRawInputCallback callback)
        {
            // Raw input is created only on the first call. Later calls only replace the callback,
            // so only the most recent callback receives events.
            if (rawInput == null)
                rawInput = RawInputFactory.setupRawInput(this, this);
            rawCallback = callback;
            return rawInput;
        }

        // iDictationHotkeyWindow
        object iDictationHotkeyWindow.window => this;

        // iRawInputCallback
        void iRawInputCallback.hotkey()
        {
            rawCallback?.hotkey();
        }

        // iRawInputCallback
        void iRawInputCallback.hotkeyDeviceLost()
        {
            rawCallback?.hotkeyDeviceLost();
        }

        // iRawInputCallback
        void iRawInputCallback.message(in RawInputMessage message)
        {
            rawCallback?.message(message);
        }

        public void Dispose()
        {
            Close();
            // The window is closed first, then the raw input object is disposed and cleared.
            rawInput?.Dispose();
            rawInput = null;
        }

        internal Action<string> toastAnimation()
        {
            // This throws if Content is not a GameChatView.
            return (this.Content as GameChatView).showToastIcon;
        }
    }
}
