/*
 * Runs ScanShellService with an SDK that refuses every licence with code -2. Scan and
 * GetInputState fail with that code or with a missing-licence message, and the probe report echoes
 * the configuration. Candidate scanner indexes start with the configured one. WithEnvironment sets
 * a variable for one action only.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;

// One class, so the tests that set environment variables never run beside those that read them.
public class ScanShellServiceTests
{
    [Fact]
    public void ScanEndsInTheSdkLicenceRefusalOrInAMissingLicence()
    {
        WithEnvironment("BRASAVIO_SCANSDK_LICENSE", "any-key", () =>
        {
            using var service = new ScanShellService();
            var error = Assert.Throws<InvalidOperationException>(() => service.Scan());
            Assert.StartsWith("ScanShell stage failed: initialize ScanShell SDK.", error.Message);
            Assert.Contains("scanner library initialization failed with code -2.", error.Message);
        });
        // A key of only whitespace is treated as not set.
        WithEnvironment("BRASAVIO_SCANSDK_LICENSE", " ", () =>
        {
            using var service = new ScanShellService();
            var error = Assert.Throws<InvalidOperationException>(() => service.Scan());
            Assert.Contains("BRASAVIO_SCANSDK_LICENSE is not set.", error.Message);
        });
    }

    [Fact]
    public void InputStateEndsInTheSdkLicenceRefusal()
    {
        // Unlike the scan test, this leaves BRASAVIO_SCANSDK_LICENSE as the process has it, yet
        // still expects the SDK's refusal code.
        using var service = new ScanShellService();
        var error = Assert.Throws<InvalidOperationException>(() => service.GetInputState());
        Assert.Contains("scanner library initialization failed with code -2.", error.Message);
    }

    [Fact]
    public void ProbeReportsTheConfiguration()
    {
        WithEnvironment("BRASAVIO_SCANSHELL_SCANNER_INDEX", "15", () =>
            WithEnvironment("BRASAVIO_SCANSDK_LICENSE", "any-key", () =>
            {
                using var service = new ScanShellService();
                // Default serializer options keep member names as written. The report's anonymous
                // members are already camelCase, so these lookups match what Program prints.
                var report = JsonDocument.Parse(JsonSerializer.Serialize(service.TryProbeScannerSdk())).RootElement;
                Assert.True(report.GetProperty("ok").GetBoolean());
                Assert.True(report.GetProperty("licenseConfigured").GetBoolean());
                Assert.Equal("environment", report.GetProperty("licenseSource").GetString());
                Assert.Equal(15, report.GetProperty("scannerIndex").GetInt32());
                Assert.Equal(ScanShellService.SdkDirectory, report.GetProperty("sdkDirectory").GetString());
            }));
    }

    [Theory]
    [InlineData(null, 13)]
    [InlineData("3", 3)]
    public void CandidateScannerIndexesStartWithTheConfiguredOneAndNeverRepeat(string? configured, int first)
    {
        WithEnvironment("BRASAVIO_SCANSHELL_SCANNER_INDEX", configured, () =>
        {
            // Duplicates are dropped and first occurrences are kept, giving 31 indexes. With 3
            // configured: 3, 14, 15, 0, 1, 2, 4 … 13, 16 … 30. When unset, 13 leads, then 14, 15,
            // 0 … 12, 16 … 30.
            var expected = new[] { first, 14, 15 }.Concat(Enumerable.Range(0, 31)).Distinct();
            Assert.Equal(expected, ScanShellService.CandidateScannerIndexes());
        });
    }

    private static void WithEnvironment(string name, string? value, Action action)
    {
        var previous = Environment.GetEnvironmentVariable(name);
        // A null value removes the variable, so a test can run as if it were never set.
        Environment.SetEnvironmentVariable(name, value);
        try
        {
            action();
        }
        finally
        {
            // Restored even when the action throws, so a failed assertion leaves no variable
            // behind for later tests. A previous value of null removes the variable again.
            Environment.SetEnvironmentVariable(name, previous);
        }
    }
}
