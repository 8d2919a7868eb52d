/*
 * One dynamic server entry read from JSON: name, country code, a long "ip_num" value and an
 * integer weight.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class DynamicServerList
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("country_code")]
    public string CountryCode { get; set; }

    [JsonPropertyName("ip_num")]
    public long IpNum { get; set; }

    [JsonPropertyName("weight")]
    public int Weight { get; set; }
}
