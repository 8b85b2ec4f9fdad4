/*
 * Checks first-name correction alone. Slips such as JQHN or J0HN become John with one logged
 * correction at confidence 0.94. A padded, mixed-case john becomes John with none logged, and Al,
 * Xyzzy and Amx pass unchanged.
 */
using System;
using Xunit;

public class ScanShellDataCorrectorTests
{
    [Theory]
    [InlineData("JQHN", "John", 0.94)]
    [InlineData("J0HN", "John", 0.94)]
    [InlineData(" joHN ", "John", null)]
    [InlineData("Al", "Al", null)]
    [InlineData("Xyzzy", "Xyzzy", null)]
    [InlineData("Amx", "Amx", null)]
    public void CorrectsOcrSlipsInCommonFirstNamesOnly(string scanned, string expected, double? confidence)
    {
        var result = ScanShellDataCorrector.Correct(new ScanShellResult(
            true, "", scanned, null, null, null, null, null, null, null, null, null, "United States", null, null,
            Array.Empty<ScanShellCorrection>()));

        Assert.Equal(expected, result.FirstName);
        // A null confidence marks a case that must log no correction, even when the value is
        // tidied.
        if (confidence is null)
        {
            Assert.Empty(result.Corrections);
            return;
        }

        var correction = Assert.Single(result.Corrections);
        Assert.Equal(("firstName", scanned, expected, confidence.Value), (correction.Field, correction.OriginalValue, correction.CorrectedValue, correction.Confidence));
    }
}
