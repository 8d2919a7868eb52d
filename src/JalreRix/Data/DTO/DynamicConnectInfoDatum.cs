/*
 * Connection details for a dynamic server read from JSON: host, integer port, and user and pass
 * strings.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class DynamicConnectInfoDatum
{
    [JsonPropertyName("host")]
    public string Host { get; set; }

    [JsonPropertyName("port")]
    public int Port { get; set; }

    [JsonPropertyName("user")]
    public string User { get; set; }

    [JsonPropertyName("pass")]
    public string Pass { get; set; }
}
