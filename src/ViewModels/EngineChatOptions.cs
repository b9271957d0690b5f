/*
 * Wraps the two engine-specific option structs in one reference-type hierarchy so either kind can
 * be passed through the same EngineChatOptions value. The implicit conversions allocate the
 * matching subclass, and each subclass keeps a readonly copy of the struct.
 */
using Voxtral;
using Whisper;

namespace GameChat.ViewModels
{
    /// <summary>
    /// Exists only for type safety when passing chat options
    /// around since WhisperOptions and VoxtralOptions were
    /// made structs.
    /// </summary>
    internal abstract class EngineChatOptions
    {
        public static implicit operator EngineChatOptions(in VoxtralChatOptions options)
        {
            return new VoxtralOptions(in options);
        }

        public static implicit operator EngineChatOptions(in GameChatOptions options)
        {
            return new WhisperOptions(in options);
        }

        /// <summary>
        /// The protected constructor means only the two subclasses below can create instances.
        /// </summary>
        protected EngineChatOptions() { }
    }

    internal sealed class VoxtralOptions : EngineChatOptions
    {
        public readonly VoxtralChatOptions options;

        public VoxtralOptions(in VoxtralChatOptions options)
        {
            // Assigning the struct copies it into the readonly field.
            this.options = options;
        }
    }

    internal sealed class WhisperOptions : EngineChatOptions
    {
        public readonly GameChatOptions options;

        public WhisperOptions(in GameChatOptions options)
        {
            this.options = options;
        }
    }
}
