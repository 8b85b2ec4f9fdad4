/*
 * Data passed between the scanner service and its callers: a queued unit of work whose task
 * completes when a worker runs it, plus immutable records for scan results, name corrections,
 * scanner input state and SDK component diagnostics.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public sealed class ScanShellWorkItem
{
    /// <summary>
    /// RunContinuationsAsynchronously stops code waiting on Task from running inline on the thread
    /// that calls Complete or Fail.
    /// </summary>
    private readonly TaskCompletionSource<object?> _completion = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public ScanShellWorkItem(Func<object?> callback)
    {
        Callback = callback;
    }

    public Func<object?> Callback { get; }
    public Task<object?> Task => _completion.Task;

    /// <summary>
    /// Because TrySetResult and TrySetException are used, a second completion is ignored rather
    /// than throwing.
    /// </summary>
    public void Complete(object? result)
    {
        _completion.TrySetResult(result);
    }

    public void Fail(Exception exception)
    {
        _completion.TrySetException(exception);
    }
}

public sealed record ScanShellResult(
    bool Ok,
    string Message,
    string? FirstName,
    string? MiddleName,
    string? LastName,
    string? DriversLicense,
    string? DateOfBirth,
    string? Address,
    string? City,
    string? State,
    string? Zip,
    string? Sex,
    string Country,
    string? ScannedImageDataUrl,
    string? FaceImageDataUrl,
    IReadOnlyList<ScanShellCorrection> Corrections);

public sealed record ScanShellCorrection(
    string Field,
    string OriginalValue,
    string CorrectedValue,
    double Confidence,
    string Reason);

public sealed record ScanShellInputState(bool Ok, int? ScannerIndex, bool PaperInTray, bool PressedButton);

public sealed record ScanShellComponent(string ProgId, string AssemblyFileName, string TypeName);

public sealed record ScanShellComponentStatus(
    string ProgId,
    bool Registered,
    bool FoundInSdkDirectory,
    string AssemblyFileName,
    string? SdkTypeName,
    string? CreatableTypeName);
