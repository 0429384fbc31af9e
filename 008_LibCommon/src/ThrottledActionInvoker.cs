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
        try
        {
            if (_funcToRun != null) await _funcToRun();
        }
        finally
        {
            _invokeSemaphore.Release();
        }
    }
}
