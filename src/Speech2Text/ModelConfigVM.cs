using EngineCommon;
using EngineCommon.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Speech2Text
{
    /// <summary>
    /// The model picker; its task completes with the loaded engine, and the path is remembered for the next start.
    /// </summary>
    public sealed class ModelConfigVM : IDisposable
    {
        private const string valLastModel = "lastModel";
        private readonly RegistryKey registryKey;
        private readonly TaskCompletionSource<TranscribeEngine> tcsResult = new TaskCompletionSource<TranscribeEngine>();
        private readonly IDisposable taskReg;

        public ModelConfigVM(RegistryKey registryKey)
        {
            this.registryKey = registryKey;
            taskReg = PendingTask.register(tcsResult);
        }

        private string lastModel => registryKey.GetValue(valLastModel) as string;

        public bool hasLastModel => lastModel != null;

        public string lastModelName => Path.GetFileName(lastModel);

        internal Task<TranscribeEngine> task => tcsResult.Task;

        public Task<TranscribeEngine> loadLastModel()
        {
            string path = lastModel;
            return Task.Run(() => TranscribeEngine.load(path));
        }

        /// <summary>
        /// Throws when the model fails to load, leaving the picker open.
        /// </summary>
        public async Task load(string path)
        {
            var engine = await Task.Run(() => TranscribeEngine.load(path));
            registryKey.SetValue(valLastModel, path);
            tcsResult.TrySetResult(engine);
        }

        public void Dispose()
        {
            taskReg.Dispose();
            tcsResult.TrySetCanceled();
        }
    }
}
