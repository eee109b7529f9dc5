// Stand-in for the tablet: its main thread. One loop runs every posted callback in order; the app's awaits
// and BeginInvokeOnMainThread come back here, as on the tablet's UI thread.
using System.Collections.Concurrent;

namespace DeviceStandIn;

class MainLoop : SynchronizationContext
{
    public static readonly MainLoop Instance = new MainLoop();

    readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
    readonly Thread thread;
    readonly object gate = new object();
    // Callbacks queued plus async void methods (the app's server calls) still running.
    int pending;

    MainLoop()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    public bool IsMainThread => Thread.CurrentThread == thread;

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (Action action in queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + e.GetType().Name + ": " + e.Message);
            }
            Done();
        }
    }

    void Done()
    {
        lock (gate)
        {
            if (--pending == 0)
                Monitor.PulseAll(gate);
        }
    }

    public override void Post(SendOrPostCallback d, object state)
    {
        lock (gate)
            pending++;
        queue.Add(() => d(state));
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsMainThread)
            d(state);
        else
            Invoke(() => d(state));
    }

    public override void OperationStarted()
    {
        lock (gate)
            pending++;
    }

    public override void OperationCompleted()
    {
        Done();
    }

    /// <summary>Runs the action on the main thread, then waits until nothing is left to run or awaited.</summary>
    public void Invoke(Action action, int timeoutSeconds = 60)
    {
        Post(_ => action(), null);
        DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
        lock (gate)
        {
            while (pending > 0 && DateTime.Now < end)
                Monitor.Wait(gate, TimeSpan.FromMilliseconds(200));
        }
    }
}
