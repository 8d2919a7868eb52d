// Stand-in for the JalreRix API: the routes and regions it serves. Every route points at this machine.
using System.Security.Cryptography;

namespace ApiServer;

public static class Catalog
{
    public record StaticRoute(string node_id, string ip, int port, string method, string password,
        string country_code, string title, int charge_type, int weight);

    public record Region(string name, string country_code, long ip_num, int weight);

    public static readonly StaticRoute[] Routes =
    [
        new("us-1", "127.0.0.1", 8381, "aes-256-gcm", "us-1-pass", "US", "United States", 1, 40),
        new("jp-1", "127.0.0.1", 8382, "aes-256-gcm", "jp-1-pass", "JP", "Japan", 1, 30),
        new("de-1", "127.0.0.1", 8383, "chacha20-ietf-poly1305", "de-1-pass", "DE", "Germany", 2, 20),
        new("gb-1", "127.0.0.1", 8384, "aes-256-gcm", "gb-1-pass", "GB", "United Kingdom", 2, 20),
        new("sg-1", "127.0.0.1", 8385, "aes-128-gcm", "sg-1-pass", "SG", "Singapore", 2, 10),
    ];

    public static readonly Region[] Regions =
    [
        new("United States", "US", 1_250_000, 50),
        new("Japan", "JP", 320_000, 30),
        new("Germany", "DE", 86_500, 20),
    ];

    public static readonly int[] RandomIntervals = [60, 120, 300];

    public static T PickByWeight<T>(IReadOnlyList<T> items, Func<T, int> weight)
    {
        int value = RandomNumberGenerator.GetInt32(items.Sum(weight));
        foreach (var item in items)
        {
            value -= weight(item);
            if (value < 0)
            {
                return item;
            }
        }

        return items[^1];
    }
}
