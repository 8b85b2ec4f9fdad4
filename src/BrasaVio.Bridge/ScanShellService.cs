/*
 * Runs an ID-scanner SDK behind a service that executes every SDK call on one dedicated STA
 * background thread. Each public entry point wraps its callback in a ScanShellWorkItem, queues it
 * and blocks until the worker completes it, so calls run one at a time in queue order. The first
 * call lazily creates the SDK components and initializes their libraries, probing scanner indexes
 * until one accepts the license. A scan validates the scanner and writes a JPEG to a temp folder.
 * It then detects the card's region and template, reads the fields, extracts the face, corrects
 * the first name and returns both images as data URLs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

public sealed partial class ScanShellService : IDisposable
{
    /// <summary>
    /// These are SDK result codes: 1 is the SDK's true flag, -1 means the selected scanner index
    /// was rejected, and -13 (library already initialized) is treated as success.
    /// </summary>
    private const int SlibTrue = 1;
    private const int SlibErrInvalidScanner = -1;
    private const int SlibLibraryAlreadyInitialized = -13;
    /// <summary>
    /// CandidateScannerIndexes tries these scanner indexes ahead of its 0–30 sweep.
    /// </summary>
    private const int CssnIdr = 13;
    private const int Cssn800Dx = 14;
    private const int Cssn800Dxn = 15;
    private const int Angle0 = 0;
    private const int SaveToFile = 0;
    private const string DefaultSdkDirectory = @"C:\Program Files (x86)\Acuant\SDK";
    private const string DefaultSdkLicense = "YOUR_SDK_LICENSE_KEY";
    /// <summary>
    /// ComponentDiagnostics checks each of these, and CreateSdkObject looks them up by ProgID; each
    /// entry names the file in the SDK folder and the type to load from it.
    /// </summary>
    private static readonly ScanShellComponent[] RequiredComponents =
    [
        new("NetScanWex.SLibEx", "NetScanWex.dll", "NetScanWex.SLibEx"),
        new("NetScanW.SLibEx", "NetScanW.dll", "NetScanW.SLibEx"),
        new("NetScanW.CImage", "NetScanW.dll", "NetScanW.CImage"),
        new("NetScanW.IdData", "NetScanW.dll", "NetScanW.IdData"),
        new("NetScanWex.IdData", "NetScanWex.dll", "NetScanWex.IdData"),
        new("NetBizCOM.CBiz", "NetBizCOM.dll", "NetBizCOM.CBiz")
    ];

    /// <summary>
    /// Win32 call that adds a folder to the process's DLL search list; the returned cookie is not
    /// kept.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32", SetLastError = true)]
    private static extern IntPtr AddDllDirectory(string newDirectory);

    /// <summary>
    /// Read once at construction, so later changes to the environment variable do not affect this
    /// instance.
    /// </summary>
    private readonly string _license;
    private readonly string _workDirectory;
    private readonly string _scanPath;
    private readonly string _facePath;
    private readonly object _sync = new();
    /// <summary>
    /// Feeds the STA worker; Dispose calls CompleteAdding, which ends the worker loop once the
    /// queue drains.
    /// </summary>
    private readonly BlockingCollection<ScanShellWorkItem> _staWorkItems = [];
    private readonly Thread _staThread;
    /// <summary>
    /// These are created during initialization on the STA thread and stay null until initialization
    /// reaches them.
    /// </summary>
    private NetScanW.SLibEx? _scanner;
    private NetScanWex.SLibEx? _scannerEx;
    private NetScanW.CImage? _image;
    private NetScanW.IdData? _idData;
    private NetScanWex.IdData? _idDataEx;
    private NetBizCOM.CBiz? _businessCard;

    /// <summary>
    /// Set only after all four libraries initialize; a failed attempt leaves it false, so the next
    /// call repeats creation and initialization from the start.
    /// </summary>
    public bool IsInitialized { get; private set; }
    public int? ActiveScannerIndex { get; private set; }
    public static string SdkDirectory =>
        Environment.GetEnvironmentVariable("BRASAVIO_SCANSHELL_SDK_DIR") ?? DefaultSdkDirectory;
    /// <summary>
    /// The value is trimmed, so a variable set only to spaces yields an empty license, which makes
    /// LicenseConfigured false and EnsureInitialized throw; an unset variable uses the default.
    /// </summary>
    public static string SdkLicense =>
        Environment.GetEnvironmentVariable("BRASAVIO_SCANSDK_LICENSE")?.Trim() ?? DefaultSdkLicense;
    public static bool LicenseConfigured { get => !string.IsNullOrWhiteSpace(SdkLicense); }
    public static string LicenseSource =>
        !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("BRASAVIO_SCANSDK_LICENSE"))
            ? "environment"
            : "old-app-default";

    /// <summary>
    /// Makes the SDK folder the current directory, adds it as a DLL directory and prepends it to
    /// PATH, so native libraries there can be found; does nothing when the folder is missing. All
    /// three changes are process-wide.
    /// </summary>
    public static void PrepareSdkProcess()
    {
        var sdkDirectory = SdkDirectory;
        if (!Directory.Exists(sdkDirectory))
        {
            return;
        }

        Environment.CurrentDirectory = sdkDirectory;
        AddDllDirectory(sdkDirectory);
        var path = Environment.GetEnvironmentVariable("PATH") ?? "";
        // PATH entries are compared whole and case-insensitively, so repeated calls do not prepend
        // again, though a variant such as a trailing backslash counts as a different entry.
        if (!path.Split(Path.PathSeparator).Any(p => p.Equals(sdkDirectory, StringComparison.OrdinalIgnoreCase)))
        {
            Environment.SetEnvironmentVariable("PATH", $"{sdkDirectory}{Path.PathSeparator}{path}");
        }
    }

    /// <summary>
    /// The temp files have fixed names, so every scan reuses them; the STA thread is a background
    /// thread and does not keep the process alive.
    /// </summary>
    public ScanShellService()
    {
        _license = SdkLicense;
        _workDirectory = Path.Combine(Path.GetTempPath(), "BrasaVioScanner");
        Directory.CreateDirectory(_workDirectory);
        _scanPath = Path.Combine(_workDirectory, "DL_BZ_ScannedImage.jpg");
        _facePath = Path.Combine(_workDirectory, "DL_FaceImage.jpg");

        _staThread = new Thread(RunStaWorker)
        {
            IsBackground = true,
            Name = "BrasaVio ScanShell STA",
        };
        _staThread.SetApartmentState(ApartmentState.STA);
        _staThread.Start();
    }

    /// <summary>
    /// Blocks until the scan finishes on the STA thread; failures surface as
    /// InvalidOperationException naming the stage that failed.
    /// </summary>
    public ScanShellResult Scan()
    {
        return InvokeOnSta(ScanOnSta);
    }

    /// <summary>
    /// Initializes on first use, then reports paper and button state by comparing the raw SDK
    /// values with SlibTrue.
    /// </summary>
    public ScanShellInputState GetInputState()
    {
        return InvokeOnSta(() =>
        {
            lock (_sync)
            {
                RunStage("initialize ScanShell SDK", EnsureInitialized);
                return new ScanShellInputState(
                    true,
                    ActiveScannerIndex,
                    _scanner!.PaperInTray == SlibTrue,
                    _scanner.PressedButton == SlibTrue);
            }
        });
    }

    private ScanShellResult ScanOnSta()
    {
        lock (_sync)
        {
            // EnsureInitialized wraps its own steps in stages too, so an error message can carry
            // both this stage name and the inner one.
            RunStage("initialize ScanShell SDK", EnsureInitialized);
            RunStage("validate ScanShell scanner", EnsureScannerReady);
            // Old images are removed first, so a face image left from an earlier scan is not
            // returned when this scan's face extraction fails.
            TryDelete(_scanPath);
            TryDelete(_facePath);

            RunStage("configure scan dimensions", () =>
            {
                _scanner!.ScanHeight = -1;
                _scanner.ScanWidth = -1;
                _scanner.Resolution = 300;
            });
            // A negative result from scanning or rotating aborts with its SDK code; the rotation
            // writes back over the same file.
            ThrowIfSdkError(RunStage("scan license image to file", () => _scanner!.ScanToFileEx(_scanPath)), "ScanShell scan failed");
            ThrowIfSdkError(RunStage("rotate scanned image", () => _image!.RotateImage("", Angle0, SaveToFile, _scanPath)), "ScanShell image rotation failed");
            var result = RunStage("extract driver license data", ExtractLicense);

            // Ok and Message set here replace those from extraction, including the fallback
            // message.
            return result with
            {
                Ok = true,
                Message = "Driver license scanned.",
                ScannedImageDataUrl = ReadDataUrl(_scanPath),
                FaceImageDataUrl = File.Exists(_facePath) ? ReadDataUrl(_facePath) : null
            };
        }
    }

    /// <summary>
    /// Serves items in arrival order until the queue is completed and drained; each exception goes
    /// to its own work item, so the loop keeps serving later calls.
    /// </summary>
    private void RunStaWorker()
    {
        foreach (var workItem in _staWorkItems.GetConsumingEnumerable())
        {
            try
            {
                workItem.Complete(workItem.Callback());
            }
            catch (Exception ex)
            {
                workItem.Fail(ex);
            }
        }
    }

    /// <summary>
    /// The caller blocks on the task, so a callback that itself calls InvokeOnSta would wait
    /// forever behind its own item on the single worker. GetResult rethrows the callback's own
    /// exception, not an AggregateException. After Dispose, Add throws because adding is complete.
    /// </summary>
    private T InvokeOnSta<T>(Func<T> callback)
    {
        var workItem = new ScanShellWorkItem(() => callback());
        _staWorkItems.Add(workItem);
        return (T)workItem.Task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Components are created first, then the scanner, ID, business-card and image libraries are
    /// initialized in that order, each in a named stage. The scanner step also selects
    /// ActiveScannerIndex.
    /// </summary>
    private void EnsureInitialized()
    {
        if (IsInitialized)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(_license))
        {
            throw new InvalidOperationException("BRASAVIO_SCANSDK_LICENSE is not set.");
        }

        _image = RunStage("create NetScanW.CImage", () => new NetScanW.CImage());
        _idData = RunStage("create NetScanW.IdData", () => new NetScanW.IdData());
        _idDataEx = RunStage("create NetScanWex.IdData", () => new NetScanWex.IdData());
        _businessCard = RunStage("create NetBizCOM.CBiz", () => new NetBizCOM.CBiz());

        AcceptAlreadyInitialized(RunStage("initialize scanner library", InitializeScannerLibrary), "scanner library");
        AcceptAlreadyInitialized(RunStage("initialize ID library", () => _idData!.InitLibrary(_license)), "ID library");
        AcceptAlreadyInitialized(RunStage("initialize business card library", () => _businessCard!.InitBizLibrary(_license)), "business card library");
        AcceptAlreadyInitialized(RunStage("initialize image library", () => _image!.InitLibrary(_license)), "image library");

        IsInitialized = true;
    }

    /// <summary>
    /// Each candidate index gets a fresh pair of scanner objects, with the index set through the
    /// extension object before InitLibrary. A non-negative or already-initialized code keeps that
    /// index, -1 moves on to the next index, and any other negative code is returned for
    /// AcceptAlreadyInitialized to reject. If every index gives -1, it throws, listing all the
    /// indexes tried.
    /// </summary>
    private int InitializeScannerLibrary()
    {
        var attempted = new List<int>();
        foreach (var index in CandidateScannerIndexes())
        {
            if (attempted.Contains(index))
            {
                continue;
            }

            attempted.Add(index);
            _scannerEx = new NetScanWex.SLibEx();
            _scanner = new NetScanW.SLibEx();
            _scannerEx.SetCurrentScannerIndex(index);
            var result = _scanner.InitLibrary(_license);
            if (result >= 0 || result == SlibLibraryAlreadyInitialized)
            {
                ActiveScannerIndex = index;
                return result;
            }

            if (result != SlibErrInvalidScanner)
            {
                return result;
            }
        }

        throw new InvalidOperationException(
            $"ScanShell scanner library initialization failed with code {SlibErrInvalidScanner}. " +
            $"Tried scanner indexes: {string.Join(", ", attempted)}.");
    }

    /// <summary>
    /// Returns rather than throws: any failure, whether while queueing or on the STA thread, comes
    /// back as an object with ok false and the described error.
    /// </summary>
    public object TryProbeScannerSdk()
    {
        try
        {
            return InvokeOnSta(ProbeScannerSdkOnSta);
        }
        catch (Exception ex)
        {
            return new { ok = false, error = DescribeException(ex) };
        }
    }

    /// <summary>
    /// A component registered under its ProgID is preferred; otherwise the type is loaded from the
    /// SDK folder. The ProgID must be one of RequiredComponents, or Single throws.
    /// </summary>
    private static object CreateSdkObject(string progId)
    {
        var progIdType = Type.GetTypeFromProgID(progId);
        if (progIdType is not null)
        {
            return Activator.CreateInstance(progIdType)
                ?? throw new InvalidOperationException($"Unable to create ScanShell SDK COM component '{progId}'.");
        }

        var component = RequiredComponents.Single(c => c.ProgId.Equals(progId, StringComparison.OrdinalIgnoreCase));
        var sdkType = LoadTypeFromSdkDirectory(component);
        if (sdkType is not null)
        {
            return CreateInstanceFromSdkType(sdkType, component.TypeName);
        }

        throw new InvalidOperationException(
            $"ScanShell SDK component '{progId}' is not visible to this process. " +
            "Set BRASAVIO_SCANSHELL_SDK_DIR to the folder containing NetScanW.dll, NetScanWex.dll, and NetBizCOM.dll, or register the SDK COM components for 32-bit use.");
    }

    /// <summary>
    /// Returns null when the folder setting is blank or the assembly file is absent, and GetType
    /// returns null when the assembly lacks the type.
    /// </summary>
    private static Type? LoadTypeFromSdkDirectory(ScanShellComponent component)
    {
        var directory = SdkDirectory;
        if (string.IsNullOrWhiteSpace(directory))
        {
            return null;
        }

        var path = Path.Combine(directory, component.AssemblyFileName);
        if (!File.Exists(path))
        {
            return null;
        }

        return Assembly.LoadFrom(path).GetType(component.TypeName);
    }

    private static object CreateInstanceFromSdkType(Type type, string typeName)
    {
        var creatableType = ResolveCreatableType(type);
        return Activator.CreateInstance(creatableType)
            ?? throw new InvalidOperationException($"Unable to create ScanShell SDK type '{typeName}' using '{creatableType.FullName}'.");
    }

    /// <summary>
    /// Concrete classes are used as they are. For an interface or abstract type, it tries the
    /// CoClass attribute, then the interop naming pattern of the same name plus "Class", for
    /// example NetScanW.SLibEx to NetScanW.SLibExClass.
    /// </summary>
    private static Type ResolveCreatableType(Type type)
    {
        if (!type.IsInterface && !type.IsAbstract)
        {
            return type;
        }

        var coClassAttribute = type.GetCustomAttribute<System.Runtime.InteropServices.CoClassAttribute>();
        if (coClassAttribute?.CoClass is not null)
        {
            return coClassAttribute.CoClass;
        }

        var conventionalType = type.Assembly.GetType(type.FullName + "Class");
        if (conventionalType is not null)
        {
            return conventionalType;
        }

        throw new InvalidOperationException($"ScanShell SDK type '{type.FullName}' is an interface and no creatable CoClass was found.");
    }

    /// <summary>
    /// Runs on the calling thread without using the STA queue; for each component it reports
    /// registration, whether the SDK folder supplies the type, and the creatable type name, or null
    /// if none resolves.
    /// </summary>
    public static IReadOnlyList<ScanShellComponentStatus> ComponentDiagnostics()
    {
        return RequiredComponents.Select(component =>
        {
            var registered = Type.GetTypeFromProgID(component.ProgId) is not null;
            var sdkType = LoadTypeFromSdkDirectory(component);
            return new ScanShellComponentStatus(
                component.ProgId,
                registered,
                sdkType is not null,
                component.AssemblyFileName,
                sdkType?.FullName,
                sdkType is null ? null : ResolveDiagnosticCreatableTypeName(sdkType));
        }).ToArray();
    }

    private static string? ResolveDiagnosticCreatableTypeName(Type type)
    {
        try
        {
            return ResolveCreatableType(type).FullName;
        }
        catch
        {
            return null;
        }
    }

    private static int ParseScannerIndex()
    {
        return int.TryParse(Environment.GetEnvironmentVariable("BRASAVIO_SCANSHELL_SCANNER_INDEX"), out var index)
            ? index
            : Cssn800Dx;
    }

    /// <summary>
    /// The configured index comes first, or CssnIdr when the variable is missing or not an integer,
    /// followed by 14, 15 and 0 through 30, with repeats removed. For example, unset gives 13, 14,
    /// 15, 0–12, 16–30, which is 31 values, and "5" gives 5, 14, 15, 0–4, 6–13, 16–30.
    /// </summary>
    public static IReadOnlyList<int> CandidateScannerIndexes()
    {
        var configuredIndex = Environment.GetEnvironmentVariable("BRASAVIO_SCANSHELL_SCANNER_INDEX");
        var indexes = new List<int>();
        if (int.TryParse(configuredIndex, out var index))
        {
            indexes.Add(index);
        }
        else
        {
            indexes.Add(CssnIdr);
        }

        indexes.Add(Cssn800Dx);
        indexes.Add(Cssn800Dxn);
        indexes.AddRange(Enumerable.Range(0, 31));
        return indexes.Distinct().ToArray();
    }

    private static object SafeProbe(Func<object> probe)
    {
        try
        {
            return probe();
        }
        catch (Exception ex)
        {
            return DescribeException(ex);
        }
    }

    /// <summary>
    /// Rewraps any failure as an InvalidOperationException naming the stage; a reflection
    /// TargetInvocationException is unwrapped so the message and inner exception describe the SDK's
    /// own error.
    /// </summary>
    private static void RunStage(string stage, Action action)
    {
        try
        {
            action();
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            throw new InvalidOperationException($"ScanShell stage failed: {stage}. {DescribeException(ex.InnerException)}", ex.InnerException);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"ScanShell stage failed: {stage}. {DescribeException(ex)}", ex);
        }
    }

    /// <summary>
    /// Same wrapping as the Action overload, for stages that return a value such as an SDK result
    /// code.
    /// </summary>
    private static T RunStage<T>(string stage, Func<T> action)
    {
        try
        {
            return action();
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            throw new InvalidOperationException($"ScanShell stage failed: {stage}. {DescribeException(ex.InnerException)}", ex.InnerException);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"ScanShell stage failed: {stage}. {DescribeException(ex)}", ex);
        }
    }

    /// <summary>
    /// For example, HResult -1 gives "TypeName: message. HResult=0xFFFFFFFF."; an HResult of 0 is
    /// left out.
    /// </summary>
    private static string DescribeException(Exception ex)
    {
        var hresult = ex.HResult == 0 ? "" : $" HResult=0x{ex.HResult:X8}.";
        return $"{ex.GetType().Name}: {ex.Message}.{hresult}";
    }

    /// <summary>
    /// Non-negative codes and the already-initialized code pass; any other negative code throws,
    /// naming the library.
    /// </summary>
    private static void AcceptAlreadyInitialized(int result, string libraryName)
    {
        if (result < 0 && result != SlibLibraryAlreadyInitialized)
        {
            throw new InvalidOperationException($"ScanShell {libraryName} initialization failed with code {result}.");
        }
    }

    /// <summary>
    /// Throws unless the scanner reports valid, and calibrates through the extension object when
    /// the scanner asks for it.
    /// </summary>
    private void EnsureScannerReady()
    {
        if (_scanner!.IsScannerValid != SlibTrue)
        {
            throw new InvalidOperationException("ScanShell scanner is not connected or not valid.");
        }

        if (_scanner.IsNeedCalibration == SlibTrue)
        {
            _scannerEx!.CalibrateScannerEx();
        }
    }

    private static bool HasReadableMember(object instance, string memberName)
    {
        return instance.GetType().GetMember(memberName).Length > 0
            || instance.GetType().GetMember($"get_{memberName}").Length > 0;
    }

    private static object? InvokeMethod(object instance, string methodName, params object?[] args)
    {
        return instance.GetType().InvokeMember(
            methodName,
            BindingFlags.InvokeMethod,
            Type.DefaultBinder,
            instance,
            args);
    }

    private static object? GetProperty(object instance, string propertyName)
    {
        return instance.GetType().InvokeMember(
            propertyName,
            BindingFlags.GetProperty,
            Type.DefaultBinder,
            instance,
            null);
    }

    private static void SetProperty(object instance, string propertyName, object value)
    {
        instance.GetType().InvokeMember(
            propertyName,
            BindingFlags.SetProperty,
            Type.DefaultBinder,
            instance,
            new[] { value });
    }

    /// <summary>
    /// DetectState returns a template id or a negative code, and a negative code switches to trying
    /// every template. ProcState and RefreshData run before any field is read, in the same order as
    /// in the fallback path.
    /// </summary>
    private ScanShellResult ExtractLicense()
    {
        var country = "United States";
        var detection = DetectState(ref country);
        if (detection < 0)
        {
            return ExtractLicenseWithTemplateFallback(detection);
        }

        ThrowIfSdkError(_idData!.ProcState("", detection), "Driver license processing failed");
        _idData.RefreshData();

        TryExtractFaceImage(detection);

        return ScanShellDataCorrector.Correct(ReadCurrentLicenseResult(country, "Driver license scanned."));
    }

    /// <summary>
    /// Tries every template id and keeps the highest-scoring result; only a strictly higher score
    /// replaces the best, so ties keep the lower id. Ids whose ProcState is negative, or that
    /// throw, are skipped, and Country is "Unknown" on this path.
    /// </summary>
    private ScanShellResult ExtractLicenseWithTemplateFallback(int detectionCode)
    {
        ScanShellResult? best = null;
        var bestScore = 0;
        var bestStateId = -1;
        foreach (var stateId in CandidateStateIds())
        {
            try
            {
                if (_idData!.ProcState("", stateId) < 0)
                {
                    continue;
                }

                _idData.RefreshData();
                var candidate = ReadCurrentLicenseResult(
                    "Unknown",
                    $"Driver license scanned with partial template fallback. State detection failed with SDK code {detectionCode}.");
                var score = ScoreLicenseResult(candidate);
                if (score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                    bestStateId = stateId;
                }
            }
            catch
            {
                // Keep probing the remaining templates.
            }
        }

        // Throws with the original detection code when no template filled any scored field.
        if (best is null || bestScore <= 0)
        {
            throw new InvalidOperationException($"Driver license state could not be detected. SDK code {detectionCode}.");
        }

        // Face extraction uses the winning template id, not the last one tried.
        TryExtractFaceImage(bestStateId);
        return ScanShellDataCorrector.Correct(best);
    }

    private static IEnumerable<int> CandidateStateIds()
    {
        return Enumerable.Range(0, 80);
    }

    private ScanShellResult ReadCurrentLicenseResult(string country, string message)
    {
        var data = _idData ?? throw new InvalidOperationException("ScanShell ID data component is not initialized.");

        return new ScanShellResult(
            true,
            message,
            FirstName: data.NameFirst?.Trim(),
            MiddleName: data.NameMiddle?.Trim(),
            LastName: data.NameLast?.Trim(),
            DriversLicense: data.license?.Trim(),
            DateOfBirth: FormatDate(data.DateOfBirth?.Trim()),
            Address: data.Address?.Trim(),
            City: data.City?.Trim(),
            State: data.State?.Trim(),
            Zip: data.Zip?.Trim(),
            Sex: data.Sex?.Trim(),
            Country: country,
            ScannedImageDataUrl: null,
            FaceImageDataUrl: null,
            Corrections: Array.Empty<ScanShellCorrection>());
    }

    /// <summary>
    /// License number scores 5, last name 3, date of birth 3, first name 2, and address and zip 1
    /// each, for at most 15. For example, license, last name and birth date score 11 and beat first
    /// name, address and zip at 4.
    /// </summary>
    private static int ScoreLicenseResult(ScanShellResult result)
    {
        var score = 0;
        if (!string.IsNullOrWhiteSpace(result.DriversLicense)) score += 5;
        if (!string.IsNullOrWhiteSpace(result.FirstName)) score += 2;
        if (!string.IsNullOrWhiteSpace(result.LastName)) score += 3;
        if (!string.IsNullOrWhiteSpace(result.DateOfBirth)) score += 3;
        if (!string.IsNullOrWhiteSpace(result.Address)) score += 1;
        if (!string.IsNullOrWhiteSpace(result.Zip)) score += 1;
        return score;
    }

    /// <summary>
    /// Tries the United States region, then Canada, Americas and Other, stopping at the first
    /// result other than -15. The country is changed only when a later region stops the search. Any
    /// result other than -15 in the first region, even a negative one, is returned at once. If
    /// every region gives -15, that code is returned and country stays "United States".
    /// </summary>
    private int DetectState(ref string country)
    {
        SetRegion("United States");
        var detection = _idData!.AutoDetectState("");
        if (detection != -15)
        {
            return detection;
        }

        foreach (var region in new[] { "Canada", "Americas", "Other" })
        {
            SetRegion(region);
            detection = _idData.AutoDetectState("");
            if (detection != -15)
            {
                country = region;
                return detection;
            }
        }

        return detection;
    }

    private void SetRegion(string region)
    {
        _idDataEx!.RegionSetDetectionSequence(GetRegionIntValue(region), -1, -1, -1, -1, -1, -1);
    }

    /// <summary>
    /// Names not listed here map to -1.
    /// </summary>
    private static int GetRegionIntValue(string region)
    {
        return region switch
        {
            "United States" => 0,
            "Canada" => 1,
            "Americas" => 2,
            "Europe" => 3,
            "Australia" => 4,
            "Asia" => 5,
            "Africa" => 6,
            "Other" => 7,
            _ => -1
        };
    }

    /// <summary>
    /// Writes the face crop from the scanned file to the face path; failures are ignored, and
    /// ScanOnSta includes the face only if the file exists afterward.
    /// </summary>
    private void TryExtractFaceImage(int stateId)
    {
        try
        {
            _idData!.GetFaceImage(_scanPath, _facePath, stateId);
        }
        catch
        {
            // Face extraction is optional; the scanned image remains valid.
        }
    }

    private static string? ReadComString(object instance, string propertyName)
    {
        try
        {
            return Convert.ToString(GetProperty(instance, propertyName))?.Trim();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Parses with the current culture and rewrites as yyyy-MM-dd, for example "03/14/1985" under
    /// en-US becomes "1985-03-14"; null or unparsable text is returned unchanged.
    /// </summary>
    private static string? FormatDate(string? value)
    {
        if (!DateTime.TryParse(value, out var parsed))
        {
            return value;
        }

        return parsed.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Always labels the data as JPEG, matching the .jpg paths that ScanOnSta writes.
    /// </summary>
    private static string ReadDataUrl(string path)
    {
        var bytes = File.ReadAllBytes(path);
        return $"data:image/jpeg;base64,{Convert.ToBase64String(bytes)}";
    }

    /// <summary>
    /// If deletion fails the file stays, and the next scan writes to the same path.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Temporary scan paths can be reused safely.
        }
    }

    /// <summary>
    /// Negative SDK results are errors; zero and positive values pass.
    /// </summary>
    private static void ThrowIfSdkError(int result, string message)
    {
        if (result < 0)
        {
            throw new InvalidOperationException($"{message}. SDK code {result}.");
        }
    }

    /// <summary>
    /// Uninitializes the scanner extension and business-card libraries on the STA thread, ignoring
    /// failures, then closes the queue so the worker ends and later calls fail.
    /// </summary>
    public void Dispose()
    {
        try
        {
            InvokeOnSta(() =>
            {
                TryUninit(_scannerEx, "UnInit");
                TryUninit(_businessCard, "UnInitBizLibrary");
                return true;
            });
        }
        catch
        {
            // Process shutdown should not fail on SDK cleanup.
        }

        _staWorkItems.CompleteAdding();
    }

    /// <summary>
    /// Calls the method by name through reflection, so it works on any component object; a null
    /// component is skipped.
    /// </summary>
    private static void TryUninit(object? component, string methodName)
    {
        try
        {
            _ = component?.GetType().InvokeMember(
                methodName,
                BindingFlags.InvokeMethod,
                Type.DefaultBinder,
                component,
                null);
        }
        catch
        {
            // Best-effort shutdown.
        }
    }
}
