// Stand-in for the Automator's paid extraction service: started from the command line, the
// account it serves has no subscription, so every extraction answers 402.
using AutomatorApi;

if (args.Length != 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: AutomatorApi <port> <token>");
    return 2;
}

await using var service = await StandInService.StartAsync(port, args[1]);
Console.WriteLine($"Stand-in extraction service on http://127.0.0.1:{port}/ (no subscription); Ctrl+C ends it.");
await service.WaitForShutdownAsync();
return 0;
