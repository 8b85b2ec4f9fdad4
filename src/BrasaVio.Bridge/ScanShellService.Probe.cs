/*
 * Builds the SDK diagnostic report. It creates the two SDK scanner objects by name, sets the
 * parsed scanner index on the first, and initialises the second with the licence and reads three
 * of its status properties. Any object that was not created is skipped, and every step goes
 * through SafeProbe.
 */
using System;

public sealed partial class ScanShellService
{
    private object ProbeScannerSdkOnSta()
    {
        var scannerIndex = ParseScannerIndex();
        object? scannerEx = null;
        object? scanner = null;
        // The object is assigned inside the lambda, so it stays null if CreateSdkObject throws,
        // and the report entries that need it become null.
        var createScannerEx = SafeProbe(() => (scannerEx = CreateSdkObject("NetScanWex.SLibEx")).GetType().FullName!);
        var createScanner = SafeProbe(() => (scanner = CreateSdkObject("NetScanW.SLibEx")).GetType().FullName!);
        // Members are evaluated in order, so InitLibrary is attempted before the three status
        // properties are read.
        return new
        {
            ok = true,
            sdkDirectory = SdkDirectory,
            licenseConfigured = LicenseConfigured,
            licenseSource = LicenseSource,
            scannerIndex,
            components = SafeProbe(ComponentDiagnostics),
            scannerEx = createScannerEx,
            scanner = createScanner,
            setCurrentScannerIndex = scannerEx is null
                ? null
                : SafeProbe(() => InvokeMethod(scannerEx!, "SetCurrentScannerIndex", scannerIndex) ?? scannerIndex),
            initLibrary = scanner is null ? null : SafeProbe(() => InvokeMethod(scanner!, "InitLibrary", _license)!),
            isScannerValid = ProbeScannerValue(scanner, "IsScannerValid"),
            paperInTray = ProbeScannerValue(scanner, "PaperInTray"),
            pressedButton = ProbeScannerValue(scanner, "PressedButton")
        };
    }

    private static object? ProbeScannerValue(object? scanner, string propertyName)
    {
        // Null here means there is no scanner, or it has no readable member of that name.
        return scanner is not null && HasReadableMember(scanner, propertyName)
            ? SafeProbe(() => GetProperty(scanner, propertyName)!)
            : null;
    }
}
