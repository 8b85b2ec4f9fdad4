// Stand-in for the Acuant ScanShell SDK's NetScanWex.dll: it keeps the scanner index and does nothing else.
namespace NetScanWex;

public class SLibEx
{
    private int _scannerIndex;

    public void SetCurrentScannerIndex(int index) => _scannerIndex = index;

    public void CalibrateScannerEx()
    {
    }

    public void UnInit()
    {
    }
}

public class IdData
{
    public void RegionSetDetectionSequence(int region1, int region2, int region3, int region4, int region5, int region6, int region7)
    {
    }
}
