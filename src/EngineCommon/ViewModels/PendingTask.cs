using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EngineCommon.ViewModels
{
    /// <summary>
    /// The screens' pending results; closing the main window cancels all of them.
    /// </summary>
    public static class PendingTask
    {
        private static readonly HashSet<Registration> pending = new HashSet<Registration>();

        private sealed class Registration : IDisposable
        {
            public Action cancel;

            public void Dispose()
            {
                lock (pending)
                    pending.Remove(this);
            }
        }

        /// <summary>
        /// Dispose the returned object to unregister the source.
        /// </summary>
        public static IDisposable register<T>(TaskCompletionSource<T> tcs)
        {
            var registration = new Registration { cancel = () => tcs.TrySetCanceled() };
            lock (pending)
                pending.Add(registration);
            return registration;
        }

        public static void cancel()
        {
            Registration[] registrations;
            lock (pending)
                registrations = pending.ToArray();
            foreach (var registration in registrations)
                registration.cancel();
        }
    }
}
