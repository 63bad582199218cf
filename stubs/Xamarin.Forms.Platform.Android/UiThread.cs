// Stand-in for the phone's main thread (Android's main Looper): one thread that runs posted work in
// order. It is the thread's SynchronizationContext, so awaits in the app's handlers come back to it.
// An exception that escapes a piece of work would stop the app on a phone; here it is written to the
// error output and kept in Errors, and the thread goes on.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        readonly Stopwatch clock = Stopwatch.StartNew();
        long lastWork;
        int busy;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public List<Exception> Errors { get; } = new List<Exception>();

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref busy);
            queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Runs action on this thread and waits for it; its exception is thrown to the caller.
        /// </summary>
        public void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until no work is queued and none has run for quiet, or at most max.
        /// </summary>
        public void Settle(TimeSpan quiet, TimeSpan max)
        {
            var end = clock.Elapsed + max;
            while (clock.Elapsed < end)
            {
                if (Volatile.Read(ref busy) == 0 && clock.ElapsedMilliseconds - Interlocked.Read(ref lastWork) >= quiet.TotalMilliseconds)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    lock (Errors)
                    {
                        Errors.Add(ex);
                    }
                    Console.Error.WriteLine("The app stopped on an error: " + ex);
                }
                Interlocked.Exchange(ref lastWork, clock.ElapsedMilliseconds);
                Interlocked.Decrement(ref busy);
            }
        }
    }
}
