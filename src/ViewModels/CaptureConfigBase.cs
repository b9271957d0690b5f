/*
 * Runs a capture-configuration screen and reports its outcome through a TaskCompletionSource. Next
 * completes it with options from the subclass, Back completes it with null, and Cancel or Dispose
 * cancel it. A subclass starts a live test session and passes it to handleSession, which waits for
 * the session to end and then puts the buttons and options back to idle. Before Next or Back
 * complete, stopCaptureAsync stops any running session and waits for it to end. If that session
 * fails, the failure goes into the result task as an exception instead.
 */
using Caliburn.Micro;
using EngineCommon;
using EngineCommon.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Whisper.ViewModels;

namespace GameChat.ViewModels
{
    public abstract class CaptureConfigBase : PropertyChangedBase, IDisposable
    {
        private readonly MainWindowVM owner;
        private readonly TaskCompletionSource<EngineChatOptions> tcsResult;
        private readonly IDisposable taskReg;

        public string captureButtonText { get; protected set; } = "Capture";
        public bool captureButtonEnabled { get; private set; } = true;

        public bool optionsEnabled { get; protected set; } = true;

        internal CaptureConfigBase(MainWindowVM owner, TranscribeEngine transcribe)
        {
            this.owner = owner;
            tcsResult = new TaskCompletionSource<EngineChatOptions>();
            // The stats view model uses the window's dispatcher, and window reads owner, so owner
            // must already be assigned here.
            performanceStats = new PerformanceStatsVM(window.Dispatcher);
            performanceStats.subscribe(transcribe);
            // The value read here is written back to the same registry name by savePreferences.
            skipCaptureConfig = owner.registryKey.getBool("skipCaptureConfig");
            taskReg = PendingTask.register(tcsResult);
        }


        internal Window window => owner.window;

        /// <summary>
        /// A task that produces the config once the view is closed.
        /// </summary>
        internal Task<EngineChatOptions> task => tcsResult.Task;

        /// <summary>
        /// Background session.
        /// </summary>
        public iChatSession session { get; protected set; }

        public PerformanceStatsVM performanceStats { get; }

        /// <summary>
        /// Show or hide the whisper config while on the listening screen.
        /// </summary>
        public bool skipCaptureConfig { get; set; }

        public abstract iChatSession startCapture();

        protected async void handleSession(iChatSession session)
        {
            // The session is disposed when this method ends, whether its task completed or
            // faulted.
            using var raii = session;

            var task = session.task;
            try
            {
                // The short delay makes the method return to its caller before the finally block
                // can run, even when the session task has already finished, so startCapture can
                // still publish the session first.
                await Task.Delay(10);
                await task;
            }
            catch { }
            finally
            {
                // These setters raise no change notifications of their own, so Refresh is what
                // updates every binding at once.
                this.session = null;
                optionsEnabled = true;
                captureButtonEnabled = true;
                captureButtonText = "Capture";
                liveCaptureVm.resetToIdle();
                Refresh();
            }
        }

        public void stopCapture()
        {
            // The button stays disabled until handleSession's finally block re-enables it once the
            // session has actually ended.
            captureButtonEnabled = false;
            NotifyOfPropertyChange(nameof(captureButtonEnabled));
            session.Dispose();
        }

        internal bool disposed { get; private set; }

        /// <summary>
        /// Cancel the capture config.
        /// </summary>
        public void Dispose()
        {
            // TrySetCanceled does nothing if Next or Back already completed the result.
            taskReg.Dispose();

            performanceStats.Dispose();
            this.disposed = true;
            tcsResult.TrySetCanceled();
        }

        /// <summary>
        /// Cancel
        /// </summary>
        internal void actCancel()
        {
            tcsResult.TrySetCanceled();
        }

        private async Task<bool> stopCaptureAsync()
        {
            // No session, or a session without a task, means there is nothing to stop, so it
            // counts as success.
            Task task = session?.task;
            if (task == null)
                return true;

            stopCapture();
            try
            {
                await task;
                return true;
            }
            catch (Exception ex)
            {
                // The exception faults the result task, and returning false stops the caller from
                // saving preferences or setting a result.
                this.tcsResult.TrySetException(ex);
                return false;
            }
        }

        private void savePreferences()
        {
            saveOptions();
            owner.registryKey.setBool("skipCaptureConfig", this.skipCaptureConfig);
        }

        /// <summary>
        /// Next
        /// </summary>
        internal async void actNext()
        {
            // The options are built before the capture is stopped.
            var options = makeResult();

            if (!await stopCaptureAsync())
                return;

            savePreferences();

            // TrySetResult ignores a second completion, such as a repeated click.
            tcsResult.TrySetResult(options);
        }

        /// <summary>
        /// Back
        /// </summary>
        internal async void actBack()
        {
            if (!await stopCaptureAsync())
                return;

            savePreferences();

            // A null result means the user went back instead of continuing.
            tcsResult.TrySetResult(null);
        }

        protected abstract iChatCaptureTestVM liveCaptureVm { get; }

        protected abstract void saveOptions();

        internal abstract EngineChatOptions makeResult();

        internal abstract bool canSkip();

        internal abstract UserControl createView();
    }
}
