/*
 * Describes one route node as received in JSON, with address, port, method, password, country,
 * title, charge type and weight.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class RouteDataDto
{
    [JsonPropertyName("node_id")]
    public string NodeId { get; set; }

    [JsonPropertyName("ip")]
    public string Ip { get; set; }

    [JsonPropertyName("port")]
    public int Port { get; set; }

    [JsonPropertyName("method")]
    public string Method { get; set; }

    [JsonPropertyName("password")]
    public string Password { get; set; }

    [JsonPropertyName("country_code")]
    public string CountryCode { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; }

    /// 1 为免费节点
    [JsonPropertyName("charge_type")]
    public int ChargeType { get; set; }

    [JsonPropertyName("weight")]
    public int Weight { get; set; }

    /// <summary>
    /// These three lack JsonPropertyName, so System.Text.Json matches them only by their C# names.
    /// Otherwise they keep their defaults until code sets them.
    /// </summary>
    public string IpNum { get; set; }

    public long IpNumTotal { get; set; }

    public ServerType Type { get; set; }
}
