// Stand-in for the phone under the app: its main (UI) thread and the MAUI dispatcher over it; not a device.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace PhoneEssentials;

/// <summary>The phone's main thread: runs posted work in order, with a SynchronizationContext so that
/// awaits started on it come back to it.</summary>
internal sealed class MainLoop : SynchronizationContext
{
    private readonly BlockingCollection<Action> _work = [];
    private readonly Thread _thread;

    public MainLoop()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "phone main thread" };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    public void Post(Action action) => _work.Add(action);

    public override void Post(SendOrPostCallback d, object? state) => Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (IsCurrent)
        {
            d(state);
            return;
        }

        using var done = new ManualResetEventSlim();
        Post(() =>
        {
            try
            {
                d(state);
            }
            finally
            {
                done.Set();
            }
        });
        done.Wait();
    }

    public override SynchronizationContext CreateCopy() => this;

    private void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in _work.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // A phone would close the app here; the stand-in reports it and keeps the thread alive.
                Console.Error.WriteLine($"[phone] unhandled exception on the main thread: {ex}");
            }
        }
    }
}

internal sealed class MainThreadDispatcher : IDispatcher
{
    private readonly MainLoop _loop;

    public MainThreadDispatcher(MainLoop loop)
    {
        _loop = loop;
    }

    public bool IsDispatchRequired => !_loop.IsCurrent;

    public bool Dispatch(Action action)
    {
        _loop.Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => _loop.Post(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new MainThreadTimer(_loop);
}

/// <summary>Every thread gets the main thread's dispatcher, as MAUI elements expect one.</summary>
internal sealed class MainThreadDispatcherProvider : IDispatcherProvider
{
    private readonly IDispatcher _dispatcher;

    public MainThreadDispatcherProvider(IDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public IDispatcher GetForCurrentThread() => _dispatcher;
}

internal sealed class MainThreadTimer : IDispatcherTimer
{
    private readonly MainLoop _loop;
    private Timer? _timer;

    public MainThreadTimer(MainLoop loop)
    {
        _loop = loop;
    }

    public event EventHandler? Tick;

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning => _timer != null;

    public void Start()
    {
        Stop();
        _timer = new Timer(_ => _loop.Post(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }

    private void OnTick()
    {
        if (!IsRepeating)
        {
            Stop();
        }

        Tick?.Invoke(this, EventArgs.Empty);
    }
}
