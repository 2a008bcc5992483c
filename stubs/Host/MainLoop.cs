// Stand-in for Android's main (UI) thread and its Looper: one thread that runs posted actions,
// timers and the continuations of async code started on it (through its SynchronizationContext).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Host
{
    public sealed class MainLoop : IDisposable
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(long Due, Action Action)> timers = new List<(long, Action)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        readonly AsyncLocal<MainLoop> startedHere;
        bool busy, stopping;
        long lastActivity;
        int appWork;

        /// <summary>Gets what an action on the loop threw (the app would have crashed).</summary>
        public Action<Exception> OnError { get; set; }
        /// <summary>Runs on the loop each time its queue empties (the renderer catching up with the app).</summary>
        public Action OnIdle { get; set; }
        public SynchronizationContext Context { get; }
        public bool IsLoopThread => Thread.CurrentThread == thread;
        long Now => clock.ElapsedMilliseconds;

        public MainLoop()
        {
            Context = new LoopContext(this);
            // Work started from the loop (Task.Run) carries this value along: appWork counts the threads running it now.
            startedHere = new AsyncLocal<MainLoop>(a =>
            {
                if (a.ThreadContextChanged && !IsLoopThread)
                    Interlocked.Add(ref appWork, (a.CurrentValue == this ? 1 : 0) - (a.PreviousValue == this ? 1 : 0));
            });
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public void Post(Action action)
        {
            lock (gate) { queue.Enqueue(action); lastActivity = Now; Monitor.PulseAll(gate); }
        }

        public void PostAfter(TimeSpan delay, Action action)
        {
            lock (gate) { timers.Add((Now + (long)Math.Max(0, delay.TotalMilliseconds), action)); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs the function on the loop thread and waits for its result (rethrows what it throws).</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsLoopThread) return func();
            if (stopping) throw new ObjectDisposedException(nameof(MainLoop));
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                if (!done.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("the main loop did not answer in 60 s");
            }
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        /// <summary>Lets the thread pool start threads at once, so app work is not starved by threads blocked in tests.</summary>
        public static void WidenPool()
        {
            ThreadPool.GetMinThreads(out int workers, out int io);
            if (workers < 32) ThreadPool.SetMinThreads(32, io);
        }

        /// <summary>
        /// Waits until the loop has had nothing to do for <paramref name="quiet"/> (200 ms by default) and no
        /// thread-pool work is pending nor work that the loop started (Task.Run) running; it is waited for while the
        /// loop stays quiet for at most 5 s. (.NET timers are not waited for: the database's connection pool
        /// keeps one running.) Gives up after
        /// <paramref name="timeout"/> (30 s by default) and then returns false.
        /// </summary>
        public bool RunUntilIdle(TimeSpan? quiet = null, TimeSpan? timeout = null)
        {
            if (IsLoopThread) throw new InvalidOperationException("RunUntilIdle cannot be called on the main loop");
            long quietMs = (long)(quiet ?? TimeSpan.FromMilliseconds(200)).TotalMilliseconds;
            long end = Now + (long)(timeout ?? TimeSpan.FromSeconds(30)).TotalMilliseconds;
            long poolQuietSince = Now;
            while (Now < end)
            {
                if (ThreadPool.PendingWorkItemCount > 0 || Volatile.Read(ref appWork) > 0)
                    poolQuietSince = Now;
                lock (gate)
                {
                    long loopQuiet = Now - lastActivity;
                    if (!busy && queue.Count == 0 && loopQuiet >= quietMs && (loopQuiet >= 5000 || Now - poolQuietSince >= quietMs))
                        return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        void Run()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            startedHere.Value = this;
            while (true)
            {
                Action next;
                lock (gate)
                {
                    while (true)
                    {
                        if (stopping) return;
                        long now = Now;
                        for (int i = 0; i < timers.Count; i++)
                            if (timers[i].Due <= now) { queue.Enqueue(timers[i].Action); timers.RemoveAt(i--); }
                        if (queue.Count > 0) { next = queue.Dequeue(); busy = true; break; }
                        long wait = 1000;
                        foreach (var t in timers) wait = Math.Min(wait, t.Due - now);
                        Monitor.Wait(gate, (int)Math.Max(1, wait));
                    }
                }
                RunSafely(next);
                bool empty;
                lock (gate) { empty = queue.Count == 0; }
                if (empty && OnIdle != null) RunSafely(OnIdle);
                lock (gate) { busy = false; lastActivity = Now; }
            }
        }

        void RunSafely(Action action)
        {
            if (SynchronizationContext.Current != Context) SynchronizationContext.SetSynchronizationContext(Context);
            try { action(); }
            catch (Exception e) { OnError?.Invoke(e); }
        }

        public void Dispose()
        {
            lock (gate) { stopping = true; Monitor.PulseAll(gate); }
            if (!IsLoopThread) thread.Join(TimeSpan.FromSeconds(5));
        }

        sealed class LoopContext : SynchronizationContext
        {
            readonly MainLoop loop;
            public LoopContext(MainLoop loop) { this.loop = loop; }
            public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => loop.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
