// Stand-in for the JalreRix API: seals route data the way RemoteClient.DecryptServer opens it
// (AES-256-GCM, 12-byte IV + body + 16-byte tag, base64).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ApiServer;

public static class RouteSealer
{
    // the client's route key (RemoteClient.DecryptServer), zero-padded to 32 bytes as AesDecryptor does
    private const string RouteKey = "YOUR_ROUTE_AES_KEY";

    public static string Seal(object value)
    {
        byte[] key = Encoding.UTF8.GetBytes(RouteKey);
        Array.Resize(ref key, 32);
        byte[] iv = RandomNumberGenerator.GetBytes(12);
        byte[] body = JsonSerializer.SerializeToUtf8Bytes(value);
        byte[] cipher = new byte[body.Length];
        byte[] tag = new byte[16];
        using var gcm = new AesGcm(key, 16);
        gcm.Encrypt(iv, body, cipher, tag);
        return Convert.ToBase64String([.. iv, .. cipher, .. tag]);
    }
}
