using System;
using System.Threading;
using System.Threading.Tasks;
using Priritia.Common.Logging;

namespace Priritia.Plugins.CommonPlugin
{
    /// <summary>
    /// Starts named background tasks; a task that fails is logged under its name.
    /// </summary>
    public class PluginTaskFactory
    {
        private static readonly Logger Log = LoggingFactory.GetLogger();

        public PluginTask StartTask(string name, Action action, TaskCreationOptions options)
        {
            Task task = Task.Factory.StartNew(action, CancellationToken.None, options, TaskScheduler.Default);
            task.ContinueWith(t => Log.ErrorFormat("Task {0} failed: {1}", name, t.Exception.InnerException),
                              TaskContinuationOptions.OnlyOnFaulted);
            return new PluginTask(task);
        }
    }

    /// <summary>
    /// A task started by PluginTaskFactory.
    /// </summary>
    public class PluginTask
    {
        public PluginTask(Task task)
        {
            Task = task;
        }

        public Task Task { get; }
    }
}
