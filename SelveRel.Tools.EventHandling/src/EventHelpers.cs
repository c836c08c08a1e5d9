using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace SelveRel.Tools.EventHandling
{
    /// <summary>
    /// Raises events. SignalEvent calls the subscribers at once; SignalEventAsync returns at once
    /// and delivers the events of one sender later, one after another in the order they were
    /// raised (also across different events of that sender). Subscribers that are controls
    /// (ISynchronizeInvoke) are called on their own thread.
    /// </summary>
    public static class EventHelpers<T> where T : EventArgs
    {
        public static void SignalEvent(EventHandler<T> handler, object sender, T args)
        {
            if (handler == null)
                return;
            foreach (EventHandler<T> subscriber in handler.GetInvocationList())
            {
                ISynchronizeInvoke target = subscriber.Target as ISynchronizeInvoke;
                if (target != null && target.InvokeRequired)
                    target.Invoke(subscriber, new object[] { sender, args });
                else
                    subscriber(sender, args);
            }
        }

        public static void SignalEventAsync(EventHandler<T> handler, object sender, T args = null, ISynchronizeInvoke eventReceiver = null)
        {
            if (handler == null)
                return;
            if (args == null)
                args = EventArgs.Empty as T;
            EventQueue.For(sender).Enqueue(() =>
            {
                foreach (EventHandler<T> subscriber in handler.GetInvocationList())
                {
                    ISynchronizeInvoke target = eventReceiver ?? subscriber.Target as ISynchronizeInvoke;
                    if (target != null && (eventReceiver != null || target.InvokeRequired))
                        target.BeginInvoke(subscriber, new object[] { sender, args });
                    else
                        subscriber(sender, args);
                }
            });
        }
    }

    /// <summary>
    /// Runs the queued deliveries of one sender on the thread pool, one at a time, in order.
    /// </summary>
    internal class EventQueue
    {
        private static readonly ConditionalWeakTable<object, EventQueue> queues = new ConditionalWeakTable<object, EventQueue>();
        private static readonly EventQueue noSenderQueue = new EventQueue();

        private readonly Queue<Action> actions = new Queue<Action>();
        private bool running;

        public static EventQueue For(object sender)
        {
            return sender == null ? noSenderQueue : queues.GetValue(sender, s => new EventQueue());
        }

        public void Enqueue(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
                if (running)
                    return;
                running = true;
            }
            ThreadPool.QueueUserWorkItem(state => Run());
        }

        private void Run()
        {
            while (true)
            {
                Action action;
                lock (actions)
                {
                    if (actions.Count == 0)
                    {
                        running = false;
                        return;
                    }
                    action = actions.Dequeue();
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("event handler failed: {0}", ex);
                }
            }
        }
    }
}
