/*
 * Debounces asynchronous actions: each schedule call replaces the pending action and restarts the
 * timer, so only the latest action runs once the given quiet period passes. One semaphore
 * serializes scheduling and running, so a schedule call made during a run waits until that run
 * ends.
 */
namespace LibCommon;

public sealed class ThrottledActionInvoker
{
    private readonly SemaphoreSlim _invokeSemaphore = new(1, 1);
    private readonly System.Timers.Timer _timer;
    private Func<Task>? _funcToRun;

    public ThrottledActionInvoker()
    {
        _timer = new System.Timers.Timer();
        _timer.Elapsed += Timer_Elapsed;
        // The timer starts with its default interval before anything is scheduled; that first tick
        // finds no function and only stops the timer.
        _timer.Enabled = true;
    }

    public async void ScheduleActionAsync(Func<Task> func, int milliseconds)
    {
        await _invokeSemaphore.WaitAsync();
        if (_timer.Enabled)
        {
            _timer.Stop();
        }

        _funcToRun = func;
        _timer.Interval = milliseconds;
        _timer.Start();
        _invokeSemaphore.Release();
    }

    private async void Timer_Elapsed(object? sender, EventArgs e)
    {
        await _invokeSemaphore.WaitAsync();
        _timer.Stop();
        // Taken and cleared, so a tick queued before the stop does not run the same function again.
        var funcToRun = _funcToRun;
        _funcToRun = null;
        try
        {
            if (funcToRun != null) await funcToRun();
        }
        catch (Exception ex)
        {
            Logger.LogError("Scheduled action failed.", ex);
        }
        finally
        {
            _invokeSemaphore.Release();
        }
    }
}
