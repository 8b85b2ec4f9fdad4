using System;
using System.Threading.Tasks;

public sealed class ScanShellWorkItem
{
    private readonly TaskCompletionSource<object?> _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public ScanShellWorkItem(Func<object?> callback)
    {
        Callback = callback;
    }

    public Func<object?> Callback { get; }
    public Task<object?> Task => _completion.Task;

    public void Complete(object? result)
    {
        _completion.TrySetResult(result);
    }

    public void Fail(Exception exception)
    {
        _completion.TrySetException(exception);
    }
}
