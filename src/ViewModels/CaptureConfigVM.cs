/*
 * Whisper version of the capture configuration. startCapture checks in turn that a capture source
 * exists, that a model is loaded and that the options validate. On any failure it shows a message
 * box and returns null. Otherwise it starts a test session, locks the options and hands the
 * session to the base class, which restores the idle state when the session ends. The test session
 * uses result(false), while makeResult builds the final options with result(true).
 */
using EngineCommon;
using EngineCommon.ViewModels;
using GameChat.Views;
using System;
using System.Windows;
using Whisper;
using Whisper.ViewModels;

namespace GameChat.ViewModels
{
    public sealed class CaptureConfigVM : CaptureConfigBase
    {
        private readonly iWhisperTranscribe transcribe;

        internal CaptureConfigVM(MainWindowVM owner, EngineCommon.TranscribeEngine transcribe) : base(owner, transcribe)
        {
            liveCapture = new ChatCaptureTestVM(window.Dispatcher);
            // This can be null, and startCapture checks for that before any session is started.
            this.transcribe = transcribe.whisper;
            gameChatOptions = new GameChatOptionsVM(transcribe.whisper, owner.registryKey);
        }

        public GameChatOptionsVM gameChatOptions { get; }

        public ChatCaptureTestVM liveCapture { get; }

        protected override iChatCaptureTestVM liveCaptureVm => liveCapture;

        public override iChatSession startCapture()
        {
            if (gameChatOptions.captureSources.Length == 0)
            {
                MessageBox.Show(window,
                    "This computer doesn't have any microphones",
                    "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }

            if (transcribe == null)
            {
                MessageBox.Show(window,
                    "Model is not loaded",
                    "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }

            string validationError = gameChatOptions.validate();
            if (validationError != null)
            {
                MessageBox.Show(window, validationError, "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            iChatSession session;
            try
            {
                // The options are passed by ref, so startSession works on this local copy.
                GameChatOptions options = gameChatOptions.result(false);
                session = liveCapture.startSession(transcribe, ref options);
            }
            catch (Exception ex)
            {
                MessageBox.Show(window, ex.Message, "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }

            // These steps run only after a session started successfully, so a failed start leaves
            // the options enabled and nothing saved.
            optionsEnabled = false;
            captureButtonText = "Stop";
            this.session = session;
            Refresh();
            gameChatOptions.save();
            // handleSession is async void and returns at its first await, so this call does not
            // wait for the session.
            handleSession(session);
            return session;
        }

        protected override void saveOptions()
        {
            gameChatOptions.save();
        }

        internal override EngineChatOptions makeResult()
        {
            // The return converts implicitly into a WhisperOptions wrapper.
            GameChatOptions options = gameChatOptions.result(true);
            return options;
        }

        internal override bool canSkip()
        {
            // Skipping is allowed only when a capture source is selected.
            return gameChatOptions.selectedCaptureSource != null;
        }

        internal override System.Windows.Controls.UserControl createView()
        {
            return new CaptureConfigView();
        }
    }
}
