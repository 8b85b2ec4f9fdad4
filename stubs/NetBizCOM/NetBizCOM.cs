// Stand-in for the Acuant ScanShell SDK's NetBizCOM.dll: every licence key refused.
namespace NetBizCOM;

public class CBiz
{
    public int InitBizLibrary(string license) => StandInSdk.LicenseRefused;

    public void UnInitBizLibrary()
    {
    }
}
