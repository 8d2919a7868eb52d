// Stand-in for the JalreRix API: its accounts, tokens, devices and captchas, kept in memory.
using System.Security.Cryptography;

namespace ApiServer;

public class Accounts
{
    public const long FreeSeconds = 3600;
    public const long FreeDataKB = 1024 * 1024;

    public record Session(string DeviceId, string? Email);

    private readonly object gate = new();
    private readonly Dictionary<string, DateTime> firstTokenAt = new();
    private readonly Dictionary<string, string> anonymousTokens = new();
    private readonly Dictionary<string, Session> sessions = new();
    private readonly Dictionary<string, string?> passwords = new();
    private readonly Dictionary<string, string> captchas = new();

    public string AnonymousToken(string deviceId)
    {
        lock (gate)
        {
            firstTokenAt.TryAdd(deviceId, DateTime.UtcNow);
            if (!anonymousTokens.TryGetValue(deviceId, out var token))
            {
                token = NewSession(deviceId, null);
                anonymousTokens[deviceId] = token;
            }

            return token;
        }
    }

    public Session? Find(string? token)
    {
        lock (gate)
        {
            return token != null && sessions.TryGetValue(token, out var session) ? session : null;
        }
    }

    public long FreeSecondsLeft(string deviceId)
    {
        lock (gate)
        {
            if (!firstTokenAt.TryGetValue(deviceId, out var since))
            {
                return FreeSeconds;
            }

            return Math.Max(0, FreeSeconds - (long)(DateTime.UtcNow - since).TotalSeconds);
        }
    }

    public bool HasAccount(string email)
    {
        lock (gate)
        {
            return passwords.ContainsKey(email);
        }
    }

    public string NewCaptcha(string email)
    {
        string code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
        lock (gate)
        {
            captchas[email] = code;
        }

        return code;
    }

    public bool CheckCaptcha(string email, string code, bool consume = false)
    {
        lock (gate)
        {
            if (!captchas.TryGetValue(email, out var expected) || expected != code)
            {
                return false;
            }

            if (consume)
            {
                captchas.Remove(email);
            }

            return true;
        }
    }

    public string? Register(string email, string code, string password, string deviceId)
    {
        lock (gate)
        {
            if (passwords.ContainsKey(email) || !CheckCaptcha(email, code, true))
            {
                return null;
            }

            passwords[email] = password;
            return NewSession(deviceId, email);
        }
    }

    public string? Login(string email, string password, string deviceId)
    {
        lock (gate)
        {
            if (!passwords.TryGetValue(email, out var expected) || expected == null || expected != password)
            {
                return null;
            }

            return NewSession(deviceId, email);
        }
    }

    public bool ResetPassword(string email, string code, string password)
    {
        lock (gate)
        {
            if (!passwords.ContainsKey(email) || !CheckCaptcha(email, code, true))
            {
                return false;
            }

            passwords[email] = password;
            return true;
        }
    }

    // binds the caller's device to an e-mail that has no account yet; a password is set later through reset-pass
    public string? BindEmail(Session session, string email)
    {
        lock (gate)
        {
            if (!passwords.TryAdd(email, null))
            {
                return null;
            }

            return NewSession(session.DeviceId, email);
        }
    }

    public void Logout(string token)
    {
        lock (gate)
        {
            if (sessions.TryGetValue(token, out var session) && session.Email != null)
            {
                sessions.Remove(token);
            }
        }
    }

    private string NewSession(string deviceId, string? email)
    {
        string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
        sessions[token] = new Session(deviceId, email);
        return token;
    }
}
