// Stand-in for the JalreRix API: checks the xj-signature that the client's HttpRequestUtil computes.
using System.Security.Cryptography;
using System.Text;

namespace ApiServer;

public static class Signature
{
    // the client's signing secret (HttpRequestUtil.sk)
    private const string Secret = "YOUR_SIGN_SECRET";
    private static readonly string[] SignedHeaders = ["ak", "device-id", "nonce", "timestamp", "token", "version"];

    public static bool IsValid(IHeaderDictionary headers)
    {
        var signed = SignedHeaders
            .Where(name => headers.ContainsKey("xj-" + name))
            .Select(name => $"{name}={headers["xj-" + name]}")
            .Order(StringComparer.Ordinal);
        string text = string.Join("&", signed) + "secret=" + Secret;
        string expected = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        return headers["xj-signature"] == expected;
    }
}
