using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Priritia.Plugins.CommonPlugin
{
    /// <summary>
    /// One dedicated single-threaded-apartment thread running the actions handed to it, one at a
    /// time and in order.
    /// </summary>
    public class MessagingThread
    {
        private readonly BlockingCollection<Action> m_actions = new BlockingCollection<Action>();
        private readonly Thread m_thread;

        public MessagingThread()
        {
            m_thread = new Thread(Run) { IsBackground = true, Name = "Plugin messaging thread" };
            m_thread.SetApartmentState(ApartmentState.STA);
            m_thread.Start();
        }

        /// <summary>
        /// Runs the action on the messaging thread and waits for it; its exception is rethrown
        /// here. Called on the messaging thread itself, it runs the action at once.
        /// </summary>
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == m_thread)
            {
                action();
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                m_actions.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            error?.Throw();
        }

        private void Run()
        {
            foreach (Action action in m_actions.GetConsumingEnumerable())
                action();
        }
    }
}
