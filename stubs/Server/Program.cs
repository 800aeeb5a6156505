// Stand-in for the game's servers: starts the backend (the .php web service), matchmaking and the room
// relay, and reads console lines.
// Usage: dotnet run --project stubs/Server [--http-port N] [--matchmaking-port N] [--relay-port N]; GAME_SERVER (default 127.0.0.1) is handed out as duelIp.
int httpPort = 8080, matchmakingPort = 1946, relayPort = 5055;
for (int i = 0; i + 1 < args.Length; i++)
    if (args[i] == "--http-port") httpPort = int.Parse(args[i + 1]);
    else if (args[i] == "--matchmaking-port") matchmakingPort = int.Parse(args[i + 1]);
    else if (args[i] == "--relay-port") relayPort = int.Parse(args[i + 1]);
string gameServer = Environment.GetEnvironmentVariable("GAME_SERVER") is { Length: > 0 } g ? g : "127.0.0.1";

var backend = new Backend(gameServer);
backend.Start(httpPort);
Console.WriteLine($"backend listening on http port {httpPort}");
new Matchmaking().Start(matchmakingPort);
new Relay(backend).Start(relayPort);
Console.WriteLine($"matchmaking on udp port {matchmakingPort}, room relay on udp port {relayPort}");

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 4 && w[0] == "reward" && (w[2] == "daily" || w[2] == "weekly"))
        backend.Reward(w[1], w[2] == "daily", w[3]);
    else if (w.Length > 0)
        Console.WriteLine("commands: reward PLAYER daily|weekly TYPE;AMOUNT");
}
Thread.Sleep(Timeout.Infinite); // no console (started in the background): keep serving
