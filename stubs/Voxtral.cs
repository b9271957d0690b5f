// Stand-in for the Voxtral speech engine, a native GPU library with its own audio capture, which this
// machine lacks. It shares the Whisper stand-in's model and session: it hears nothing and reports how
// long it recorded from the default microphone.
using EngineCommon;
using System;
using Whisper;

namespace Voxtral
{
    public interface iVoxtralTranscribe : IDisposable
    {
        iGameChatSession gameChatSession(iVoxtralChatSink sink, ref VoxtralChatOptions options);

        event Action<TimeSpan, TimeSpan> transcribed;
    }

    public struct VoxtralChatOptions { }

    public interface iVoxtralChatSink
    {
        void stateChanged(eGameChatState newState, string why);

        void onNewText(in GameChatWindowInterop metadata, string newText);

        void onNewToken();
    }

    public readonly struct GameChatWindowInterop
    {
        public readonly eGameChatTextStatus textStatus;

        public GameChatWindowInterop(eGameChatTextStatus textStatus)
        {
            this.textStatus = textStatus;
        }
    }

    public static class Library
    {
        public static iVoxtralTranscribe loadModel(string path)
        {
            return new VoxtralModel(path);
        }
    }

    sealed class VoxtralModel : StubModel, iVoxtralTranscribe
    {
        public VoxtralModel(string path) : base(path) { }

        public iGameChatSession gameChatSession(iVoxtralChatSink sink, ref VoxtralChatOptions options)
        {
            return new StubChatSession(this, "the default microphone", sink.stateChanged,
                (status, text) => sink.onNewText(new GameChatWindowInterop(status), text));
        }
    }
}
