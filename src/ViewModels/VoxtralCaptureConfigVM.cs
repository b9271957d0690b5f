/*
 * Runs a capture test for a Voxtral engine. It takes the Voxtral interface from the engine passed
 * to the base. It runs a test session through a ChatCaptureTestVM tied to the window's dispatcher.
 * Once the session starts, it switches the screen into its capturing state. Voxtral has no options
 * here, so nothing is saved and makeResult returns empty options.
 */
using EngineCommon;
using EngineCommon.ViewModels;
using GameChat.Views;
using System;
using System.Windows;
using Voxtral;
using Whisper.ViewModels;

namespace GameChat.ViewModels
{
    /// <summary>
    /// Capture setup for a Voxtral model, which records from the default microphone.
    /// </summary>
    public sealed class VoxtralCaptureConfigVM : CaptureConfigBase
    {
        private readonly iVoxtralTranscribe transcribe;

        internal VoxtralCaptureConfigVM(MainWindowVM owner, TranscribeEngine transcribe) : base(owner, transcribe)
        {
            // window is inherited from the base, so the base constructor has already run; its
            // dispatcher is where the test session posts state and log updates.
            liveCapture = new ChatCaptureTestVM(window.Dispatcher);
            this.transcribe = transcribe.voxtral;
        }

        public ChatCaptureTestVM liveCapture { get; }

        protected override iChatCaptureTestVM liveCaptureVm => liveCapture;

        /// <summary>
        /// Returns null after showing a message when the session fails to start.
        /// </summary>
        public override iChatSession startCapture()
        {
            try
            {
                VoxtralChatOptions options = new VoxtralChatOptions();
                // The options are empty and only fill the ref parameter. Any exception from
                // starting the session is shown to the user and leaves the screen's state
                // unchanged.
                session = liveCapture.startSession(transcribe, ref options);
            }
            catch (Exception ex)
            {
                MessageBox.Show(window, ex.Message, "Unable to start the capture", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }

            // Options are locked and the button becomes Stop only after a successful start.
            // Refresh then notifies the view before handleSession takes the session.
            optionsEnabled = false;
            captureButtonText = "Stop";
            Refresh();
            handleSession(session);
            return session;
        }

        protected override void saveOptions() { }

        internal override EngineChatOptions makeResult()
        {
            return new VoxtralChatOptions();
        }

        /// <summary>
        /// Returns true regardless of any state.
        /// </summary>
        internal override bool canSkip() => true;

        internal override System.Windows.Controls.UserControl createView()
        {
            return new CaptureConfigView();
        }
    }
}
