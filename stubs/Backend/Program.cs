// Stand-in for the time backend and its broker, not the real thing: starts BackendHost and reads typed commands.
using Backend;

var folder = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "backend-data");
await using var host = await BackendHost.StartAsync(folder, Console.Out);
Console.WriteLine($"Backend: broker on 127.0.0.1:{BackendHost.Port}, certificates in {Path.GetFullPath(folder)}");
Console.WriteLine($"Fingerprint: {host.Fingerprint}");
Console.WriteLine("Commands: status <customerId> <Status> | revoke <token> | ping | drop | quit");
while (Console.ReadLine() is { } line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    switch (words.FirstOrDefault())
    {
        case null: break;
        case "status" when words.Length == 3 && int.TryParse(words[1], out var customerId):
            await host.SetBackendStatusAsync(customerId, words[2]);
            break;
        case "revoke" when words.Length == 2: await host.RevokeAsync(words[1]); break;
        case "ping": await host.PingAsync(); break;
        case "drop": await host.DropConnectionsAsync(); break;
        case "quit": return;
        default: Console.WriteLine("Commands: status <customerId> <Status> | revoke <token> | ping | drop | quit"); break;
    }
}
await Task.Delay(Timeout.Infinite); // no (more) input, e.g. started in the background: run until killed
