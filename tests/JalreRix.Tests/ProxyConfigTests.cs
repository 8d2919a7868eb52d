/*
 * Parses the JSON that ProxyConfig produces and checks its outbound tagged proxy. GenerateSSConfig
 * must give a shadowsocks outbound with method and password, and GenerateS5Config a socks outbound
 * with username and password. The socks config must also send the server's own address to direct
 * DNS.
 */
using System.Text.Json;
using JalreRix.Components.Proxy;
using Xunit;

namespace JalreRix.Tests;

public class ProxyConfigTests
{
    /// <summary>
    /// Uses Single, so a config with no proxy outbound, or with two, fails the test as well.
    /// </summary>
    private static JsonElement ProxyOutbound(JsonDocument config)
    {
        return config.RootElement.GetProperty("outbounds").EnumerateArray()
            .Single(o => o.GetProperty("tag").GetString() == "proxy");
    }

    [Fact]
    public void ShadowsocksConfigCarriesTheStaticRouteInItsProxyOutbound()
    {
        using var config = JsonDocument.Parse(new ProxyConfig().GenerateSSConfig("127.0.0.1", 8388, "aes-256-gcm", "secret"));

        var proxy = ProxyOutbound(config);
        Assert.Equal("shadowsocks", proxy.GetProperty("type").GetString());
        Assert.Equal("127.0.0.1", proxy.GetProperty("server").GetString());
        Assert.Equal(8388, proxy.GetProperty("server_port").GetInt32());
        Assert.Equal("aes-256-gcm", proxy.GetProperty("method").GetString());
        Assert.Equal("secret", proxy.GetProperty("password").GetString());
        // The route's final outbound must name proxy, the tag found above.
        Assert.Equal("proxy", config.RootElement.GetProperty("route").GetProperty("final").GetString());
    }

    [Fact]
    public void SocksConfigCarriesTheDynamicRouteAndResolvesItsServerDirectly()
    {
        using var config = JsonDocument.Parse(new ProxyConfig().GenerateS5Config("127.0.0.2", 1080, "user", "pass"));

        var proxy = ProxyOutbound(config);
        Assert.Equal("socks", proxy.GetProperty("type").GetString());
        Assert.Equal("127.0.0.2", proxy.GetProperty("server").GetString());
        Assert.Equal(1080, proxy.GetProperty("server_port").GetInt32());
        Assert.Equal("user", proxy.GetProperty("username").GetString());
        Assert.Equal("pass", proxy.GetProperty("password").GetString());

        // Only the first DNS rule and the first entry of its domain list are checked; that entry
        // must be the socks server address and must use dns-direct.
        var directRule = config.RootElement.GetProperty("dns").GetProperty("rules")[0];
        Assert.Equal("127.0.0.2", directRule.GetProperty("domain")[0].GetString());
        Assert.Equal("dns-direct", directRule.GetProperty("server").GetString());
    }
}
