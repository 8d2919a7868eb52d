/*
 * Maps four JSON string properties, ip, country, iso and city, onto properties; any that is
 * missing stays null.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class IpInfoDatum
{
    [JsonPropertyName("ip")]
    public string Ip { get; set; }

    [JsonPropertyName("country")]
    public string Country { get; set; }

    [JsonPropertyName("iso")]
    public string Iso { get; set; }

    [JsonPropertyName("city")]
    public string City { get; set; }
}
