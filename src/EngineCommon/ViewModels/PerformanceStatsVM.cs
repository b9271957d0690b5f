/*
 * Turns each transcription event of the engine into a one-line speed figure that a view can bind
 * to. subscribe attaches the handler and keeps the engine so that Dispose can detach it. The
 * handler formats the text where it is called, then sets the property and raises its change notice
 * on the dispatcher's thread.
 */
using Caliburn.Micro;
using System;
using System.Windows.Threading;

namespace EngineCommon.ViewModels
{
    /// <summary>
    /// Shows how fast the engine transcribes.
    /// </summary>
    public sealed class PerformanceStatsVM : PropertyChangedBase, IDisposable
    {
        private readonly Dispatcher dispatcher;
        private TranscribeEngine engine;

        public PerformanceStatsVM(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public string text { get; private set; }

        public void subscribe(TranscribeEngine engine)
        {
            this.engine = engine;
            engine.transcribed += transcribed;
        }

        private void transcribed(TimeSpan audio, TimeSpan elapsed)
        {
            // Formatted on the calling thread. For example, 12.34 s of audio and 1.5 s elapsed
            // give "12.3 s of audio in 1.50 s".
            string stats = $"{audio.TotalSeconds:F1} s of audio in {elapsed.TotalSeconds:F2} s";
            dispatcher.BeginInvoke(new Action(() =>
            {
                text = stats;
                NotifyOfPropertyChange(nameof(text));
            }));
        }

        public void Dispose()
        {
            // Null before subscribe and after a first Dispose, so Dispose can run more than once.
            if (engine != null)
                engine.transcribed -= transcribed;
            engine = null;
        }
    }
}
