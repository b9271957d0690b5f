using System;
using System.Threading.Tasks;

namespace EngineCommon.ViewModels
{
    /// <summary>
    /// A test session on the capture setup screen; its task ends when it is disposed, or faults.
    /// </summary>
    public interface iChatSession : IDisposable
    {
        Task task { get; }

        void speechToText();
    }

    public interface iChatCaptureTestVM
    {
        void resetToIdle();
    }
}
