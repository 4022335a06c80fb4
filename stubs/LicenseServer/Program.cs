// Runs the licence server stand-in (see LicenseServerStub.cs) until Ctrl+C.
using LicenseServer;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: LicenseServer http://127.0.0.1:PORT/");
    return 1;
}

using var server = new LicenseServerStub(args[0]);
server.Start();
Console.WriteLine($"Licence server stand-in listening on {args[0]} (it refuses every request). Ctrl+C stops it.");

var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stopped.TrySetResult();
};
await stopped.Task;
return 0;
