// Stand-in for the Acuant ScanShell SDK, which cannot be had here: its return codes, shared by the three
// stand-in assemblies. The SDK's licence key stays in force: every key is refused, so the library never
// initialises, and every other call behaves as the SDK does while its library is not initialised.
internal static class StandInSdk
{
    public const int LicenseRefused = -2;
    public const int NotInitialized = -3;
}
