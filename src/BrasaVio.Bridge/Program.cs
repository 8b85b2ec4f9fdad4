/*
 * Runs the command named by the first argument, after preparing the SDK process, and prints its
 * result as camelCase JSON. The exit code is 0 on success, 2 for a missing or unknown command, and
 * 1 on an exception.
 */
using System;
using System.Linq;
using System.Text.Json;

var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
try
{
    ScanShellService.PrepareSdkProcess();
    using var service = new ScanShellService();
    object? result = args.FirstOrDefault() switch
    {
        "scan" => service.Scan(),
        "state" => service.GetInputState(),
        "probe" => service.TryProbeScannerSdk(),
        "components" => ScanShellService.ComponentDiagnostics(),
        _ => null
    };
    if (result is null)
    {
        Console.Error.WriteLine("usage: BrasaVio.Bridge scan|state|probe|components");
        return 2;
    }

    Console.WriteLine(JsonSerializer.Serialize(result, json));
    return 0;
}
catch (Exception ex)
{
    // Errors also go to standard output, as JSON with ok set to false.
    Console.WriteLine(JsonSerializer.Serialize(new { ok = false, error = ex.Message }, json));
    return 1;
}
