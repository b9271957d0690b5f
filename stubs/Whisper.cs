// Stand-in for the Whisper speech engine, a native GPU library with its own audio capture, which this
// machine lacks. It loads no weights and hears nothing: a session only measures how long it recorded.
// The session and model classes here serve the Voxtral stand-in too.
using EngineCommon;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Whisper
{
    public interface iWhisperTranscribe : IDisposable
    {
        string[] listCaptureDevices();

        event Action<TimeSpan, TimeSpan> transcribed;
    }

    public struct GameChatOptions
    {
        public string captureDevice;
        public bool lowPriority;
    }

    public interface iGameChatSink
    {
        void stateChanged(eGameChatState newState, string why);

        void onNewText(in GameChatPointers pointers);
    }

    public readonly struct GameChatPointers
    {
        public readonly eGameChatTextStatus textStatus;
        public readonly byte[] text;

        public GameChatPointers(eGameChatTextStatus textStatus, byte[] text)
        {
            this.textStatus = textStatus;
            this.text = text;
        }

        public static implicit operator GameChatSpans(in GameChatPointers pointers)
        {
            return new GameChatSpans { textBlob = pointers.text };
        }
    }

    public ref struct GameChatSpans
    {
        public ReadOnlySpan<byte> textBlob;
    }

    public static class WhisperTranscribeExt
    {
        public static iGameChatSession gameChatSession(this iWhisperTranscribe transcribe, iGameChatSink sink, ref GameChatOptions options)
        {
            return new StubChatSession((StubModel)transcribe, options.captureDevice, sink.stateChanged,
                (status, text) => sink.onNewText(new GameChatPointers(status, Encoding.UTF8.GetBytes(text ?? ""))));
        }
    }

    public static class Library
    {
        public static iWhisperTranscribe loadModel(string path)
        {
            return new WhisperModel(path);
        }
    }

    sealed class WhisperModel : StubModel, iWhisperTranscribe
    {
        public WhisperModel(string path) : base(path) { }

        public string[] listCaptureDevices()
        {
            // This stub always lists one fixed device, unlike the library, which lists the
            // machine's capture devices.
            return new[] { "Default microphone" };
        }
    }

    /// <summary>
    /// A model file that was found; nothing is read from it.
    /// </summary>
    class StubModel : IDisposable
    {
        public StubModel(string path)
        {
            // This stub only checks that the file exists and never reads it, unlike the library,
            // which reads the model's weights.
            if (!File.Exists(path))
                throw new FileNotFoundException("The model file was not found", path);
        }

        public event Action<TimeSpan, TimeSpan> transcribed;

        internal void raiseTranscribed(TimeSpan audio, TimeSpan elapsed)
        {
            transcribed?.Invoke(audio, elapsed);
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Toggles Idle → Recording → Transcribing → text → Idle; recordings under half a second are too short.
    /// </summary>
    sealed class StubChatSession : iGameChatSession, IDisposable
    {
        readonly StubModel model;
        readonly string device;
        readonly Action<eGameChatState, string> stateChanged;
        readonly Action<eGameChatTextStatus, string> newText;
        Stopwatch recording;

        public StubChatSession(StubModel model, string device, Action<eGameChatState, string> stateChanged, Action<eGameChatTextStatus, string> newText)
        {
            this.model = model;
            this.device = device;
            this.stateChanged = stateChanged;
            this.newText = newText;
        }

        public void speechToText()
        {
            if (recording == null)
            {
                recording = Stopwatch.StartNew();
                stateChanged(eGameChatState.Recording, $"Recording from {device}");
                return;
            }
            TimeSpan recorded = recording.Elapsed;
            recording = null;
            var elapsed = Stopwatch.StartNew();
            stateChanged(eGameChatState.Transcribing, $"Transcribing {recorded.TotalSeconds:F1} s of audio");
            if (recorded.TotalSeconds < 0.5)
                newText(eGameChatTextStatus.TooShort, null);
            else
            {
                newText(eGameChatTextStatus.Text, $"Recorded {recorded.TotalSeconds:F1} seconds from {device}.");
                model.raiseTranscribed(recorded, elapsed.Elapsed);
            }
            stateChanged(eGameChatState.Idle, "Ready");
        }

        public void Dispose()
        {
            recording = null;
        }
    }
}
