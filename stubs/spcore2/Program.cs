// Stand-in for spcore2.exe, the sing-box proxy core that ProxyCore starts (no tunnel, no traffic):
// it takes `run --disable-color -c <config>`, reads the config that ProxyConfig made, prints the proxy
// outbound it would use, and runs until it is killed (ProxyCore kills it to disconnect).
using System.Text.Json;

int configAt = Array.IndexOf(args, "-c");
if (args.FirstOrDefault() != "run" || configAt < 0 || configAt + 1 >= args.Length)
{
    Console.Error.WriteLine("usage: spcore2 run [--disable-color] -c <config>");
    return 1;
}

using var config = JsonDocument.Parse(File.ReadAllText(args[configAt + 1]));
var proxy = config.RootElement.GetProperty("outbounds").EnumerateArray()
    .First(outbound => outbound.GetProperty("tag").GetString() == "proxy");
string type = proxy.GetProperty("type").GetString()!;
string detail = proxy.TryGetProperty("method", out var method)
    ? $"method {method.GetString()}"
    : $"user {proxy.GetProperty("username").GetString()}";
Console.WriteLine($"proxy outbound: {type} {proxy.GetProperty("server").GetString()}:{proxy.GetProperty("server_port").GetInt32()} ({detail})");

Thread.Sleep(Timeout.Infinite);
return 0;
