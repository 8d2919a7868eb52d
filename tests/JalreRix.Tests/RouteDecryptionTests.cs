/*
 * Checks AesDecryptor.Decrypt against text sealed here with AES-GCM, laid out as base64 of a
 * 12-byte IV, the ciphertext and a 16-byte tag. A sealed route list must open and deserialize into
 * RouteDataDto, with either a string key or a raw 32-byte key. A flipped byte, a too-short input
 * or an empty string must be refused with an exception.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JalreRix.Components.Utils;
using JalreRix.Data.DTO;
using Xunit;

namespace JalreRix.Tests;

public class RouteDecryptionTests
{
    // the key that RemoteClient.DecryptServer and GetDyRouteData open the server's lists with
    private const string RouteKey = "YOUR_ROUTE_AES_KEY";

    private static byte[] Seal(string plain, byte[]? key = null)
    {
        key ??= Encoding.UTF8.GetBytes(RouteKey);
        // Array.Resize keeps the leading key bytes and cuts or zero-fills the rest to 32, the key
        // length AES-256 needs.
        Array.Resize(ref key, 32);
        byte[] iv = RandomNumberGenerator.GetBytes(12);
        byte[] body = Encoding.UTF8.GetBytes(plain);
        byte[] cipher = new byte[body.Length];
        byte[] tag = new byte[16];
        using var gcm = new AesGcm(key, 16);
        gcm.Encrypt(iv, body, cipher, tag);
        // With the two-byte text "[]" the result is 12 + 2 + 16 = 30 bytes.
        return [.. iv, .. cipher, .. tag];
    }

    [Fact]
    public void EncryptedRouteListOpensIntoRoutes()
    {
        const string list = """
            [{"node_id":"n1","ip":"127.0.0.1","port":8388,"method":"aes-256-gcm","password":"p1",
              "country_code":"US","title":"United States","charge_type":1,"weight":5}]
            """;

        var routes = JsonSerializer.Deserialize<List<RouteDataDto>>(
            AesDecryptor.Decrypt(Convert.ToBase64String(Seal(list)), RouteKey));

        var route = Assert.Single(routes);
        Assert.Equal("n1", route.NodeId);
        Assert.Equal("127.0.0.1", route.Ip);
        Assert.Equal(8388, route.Port);
        Assert.Equal("aes-256-gcm", route.Method);
        Assert.Equal("p1", route.Password);
        Assert.Equal("US", route.CountryCode);
        Assert.Equal("United States", route.Title);
        Assert.Equal(1, route.ChargeType);
        Assert.Equal(5, route.Weight);

        // a 32-byte key that is no UTF-8 text opens the list too
        byte[] rawKey = Enumerable.Range(0x80, 32).Select(b => (byte)b).ToArray();
        // Here the byte-array form of Decrypt is called, so the key never passes through text.
        Assert.Equal(list, AesDecryptor.Decrypt(Convert.ToBase64String(Seal(list, rawKey)), rawKey));
    }

    [Fact]
    public void AlteredOrTruncatedTextIsRefused()
    {
        byte[] sealedList = Seal("[]");
        // Index 13 lies in the ciphertext, just past the 12-byte IV, so flipping one bit there
        // must fail the tag check; ThrowsAny also accepts subclasses of CryptographicException.
        sealedList[13] ^= 0x01;
        Assert.ThrowsAny<CryptographicException>(() => AesDecryptor.Decrypt(Convert.ToBase64String(sealedList), RouteKey));

        // 28 bytes hold an IV and a tag with no ciphertext, and this must raise exactly
        // CryptographicException.
        string tooShort = Convert.ToBase64String(new byte[28]);
        Assert.Throws<CryptographicException>(() => AesDecryptor.Decrypt(tooShort, RouteKey));
        // An empty string must raise exactly ArgumentException.
        Assert.Throws<ArgumentException>(() => AesDecryptor.Decrypt("", RouteKey));
    }
}
