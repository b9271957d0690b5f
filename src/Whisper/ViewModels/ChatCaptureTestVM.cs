/*
 * Drives the test session of the capture setup screen. ChatCaptureTestVM holds the chat state
 * bound to the view and starts a ChatTestSession for either engine, passing the session in as the
 * sink. The sink's callbacks queue state changes and log lines onto the UI dispatcher. An Error
 * state also faults the session's task. Disposing the session disposes the engine session and
 * completes the task.
 */
using Caliburn.Micro;
using EngineCommon;
using EngineCommon.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using Voxtral;

namespace Whisper.ViewModels
{
    /// <summary>
    /// The state of the capture setup screen's test session.
    /// </summary>
    public sealed class ChatCaptureTestVM : PropertyChangedBase, iChatCaptureTestVM
    {
        /// <summary>
        /// Sessions use this to post their updates to the UI thread.
        /// </summary>
        internal readonly Dispatcher dispatcher;

        public ChatCaptureTestVM(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public eGameChatState chatState { get; private set; }

        /// <summary>
        /// Sessions call this through the dispatcher, so the change notification is raised on the
        /// UI thread.
        /// </summary>
        internal void setState(eGameChatState state)
        {
            chatState = state;
            NotifyOfPropertyChange(nameof(chatState));
        }

        public ChatTestSession startSession(iWhisperTranscribe transcribe, ref GameChatOptions options)
        {
            var session = new ChatTestSession(this);
            // The sink is built first because the engine needs it; its session field is filled
            // only after gameChatSession returns.
            session.session = transcribe.gameChatSession(session, ref options);
            return session;
        }

        public ChatTestSession startSession(iVoxtralTranscribe transcribe, ref VoxtralChatOptions options)
        {
            var session = new ChatTestSession(this);
            session.session = transcribe.gameChatSession(session, ref options);
            return session;
        }

        public void resetToIdle()
        {
            setState(eGameChatState.Idle);
        }
    }

    /// <summary>
    /// Sink of either engine: posts the states to the owner and the states and texts to the log.
    /// The task ends when disposed, and faults on an error state.
    /// </summary>
    public sealed class ChatTestSession : iChatSession, iGameChatSink, iVoxtralChatSink
    {
        private readonly ChatCaptureTestVM owner;
        /// <summary>
        /// Set to true on Dispose or faulted on an Error state; both use TrySet, so whichever
        /// happens first wins.
        /// </summary>
        private readonly TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
        internal iGameChatSession session;

        internal ChatTestSession(ChatCaptureTestVM owner)
        {
            this.owner = owner;
        }

        public ObservableCollection<string> log { get; } = new ObservableCollection<string>();

        public Task task => tcs.Task;

        public void speechToText()
        {
            // Forwards the toggle to the engine session, which is null until startSession has
            // returned.
            session.speechToText();
        }

        public void Dispose()
        {
            (session as IDisposable)?.Dispose();
            // After an Error the task is already faulted, and this call leaves it so.
            tcs.TrySetResult(true);
        }

        private void stateChanged(eGameChatState newState, string why)
        {
            // BeginInvoke queues the update on the UI thread without waiting, so states reach the
            // view in the order they were posted.
            owner.dispatcher.BeginInvoke(new Action(() =>
            {
                owner.setState(newState);
                log.Add($"{newState}: {why}");
            }));
            // The fault is set at once on the calling thread, before the queued state reaches the
            // view; why becomes the exception message.
            if (newState == eGameChatState.Error)
                tcs.TrySetException(new Exception(why));
        }

        private void newText(eGameChatTextStatus status, string text)
        {
            // For any status but Text the log shows the status name, such as TooShort, in place of
            // the text.
            string line = status == eGameChatTextStatus.Text ? text : status.ToString();
            owner.dispatcher.BeginInvoke(new Action(() => log.Add(line)));
        }

        void iGameChatSink.stateChanged(eGameChatState newState, string why) => stateChanged(newState, why);

        void iVoxtralChatSink.stateChanged(eGameChatState newState, string why) => stateChanged(newState, why);

        void iGameChatSink.onNewText(in GameChatPointers pointers)
        {
            GameChatSpans spans = pointers;
            // The Whisper sink receives UTF-8 bytes and decodes them here; the Voxtral sink is
            // handed a string.
            newText(pointers.textStatus, Net4Compat.GetString(Encoding.UTF8, spans.textBlob));
        }

        void iVoxtralChatSink.onNewText(in GameChatWindowInterop metadata, string newText) => this.newText(metadata.textStatus, newText);

        /// <summary>
        /// Token progress is ignored; only finished text is logged.
        /// </summary>
        void iVoxtralChatSink.onNewToken() { }
    }
}
