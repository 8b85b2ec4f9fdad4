// Stand-in for the Acuant ScanShell SDK's NetScanW.dll: no scanner, and every licence key refused.
namespace NetScanW;

public class SLibEx
{
    public int IsScannerValid => 0;
    public int IsNeedCalibration => 0;
    public int PaperInTray => 0;
    public int PressedButton => 0;
    public int ScanHeight { get; set; }
    public int ScanWidth { get; set; }
    public int Resolution { get; set; }

    public int InitLibrary(string license) => StandInSdk.LicenseRefused;

    public int ScanToFileEx(string fileName) => StandInSdk.NotInitialized;
}

public class CImage
{
    public int InitLibrary(string license) => StandInSdk.LicenseRefused;

    public int RotateImage(string sourceFile, int angle, int saveType, string targetFile) => StandInSdk.NotInitialized;
}

public class IdData
{
    public string? NameFirst => null;
    public string? NameMiddle => null;
    public string? NameLast => null;
    public string? license => null;
    public string? DateOfBirth => null;
    public string? Address => null;
    public string? City => null;
    public string? State => null;
    public string? Zip => null;
    public string? Sex => null;

    public int InitLibrary(string license) => StandInSdk.LicenseRefused;

    public int AutoDetectState(string fileName) => StandInSdk.NotInitialized;

    public int ProcState(string fileName, int stateId) => StandInSdk.NotInitialized;

    public void RefreshData()
    {
    }

    public void GetFaceImage(string sourceFile, string faceFile, int stateId)
    {
    }
}
