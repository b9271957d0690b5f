using System;
using System.IO;
using Voxtral;
using Whisper;

namespace EngineCommon
{
    /// <summary>
    /// A loaded speech model: either a Whisper or a Voxtral engine.
    /// </summary>
    public sealed class TranscribeEngine : IDisposable
    {
        public iWhisperTranscribe whisper { get; }
        public iVoxtralTranscribe voxtral { get; }

        public bool isWhisper => whisper != null;
        public bool isVoxtral => voxtral != null;

        private TranscribeEngine(iWhisperTranscribe whisper, iVoxtralTranscribe voxtral)
        {
            this.whisper = whisper;
            this.voxtral = voxtral;
        }

        /// <summary>
        /// A .gguf file is a Voxtral model, anything else a Whisper model.
        /// </summary>
        public static TranscribeEngine load(string path)
        {
            if (string.Equals(Path.GetExtension(path), ".gguf", StringComparison.OrdinalIgnoreCase))
                return new TranscribeEngine(null, Voxtral.Library.loadModel(path));
            return new TranscribeEngine(Whisper.Library.loadModel(path), null);
        }

        /// <summary>
        /// Raised by the engine after each transcription with the length of the audio and the time it took.
        /// </summary>
        public event Action<TimeSpan, TimeSpan> transcribed
        {
            add
            {
                if (isWhisper) whisper.transcribed += value;
                else voxtral.transcribed += value;
            }
            remove
            {
                if (isWhisper) whisper.transcribed -= value;
                else voxtral.transcribed -= value;
            }
        }

        public void Dispose()
        {
            whisper?.Dispose();
            voxtral?.Dispose();
        }
    }
}
