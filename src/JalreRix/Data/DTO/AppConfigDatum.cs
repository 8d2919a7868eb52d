/*
 * Deserialization target for application configuration JSON, mapping snake_case keys onto
 * properties; note that OfficialUrl is read from the key web_official_url.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class AppConfigDatum
{
    [JsonPropertyName("app_download_url")]
    public string AppDownloadUrl { get; set; }

    [JsonPropertyName("free_package_size")]
    public long FreePackageSize { get; set; }

    [JsonPropertyName("traffic_free_duration")]
    public long TrafficFreeDuration { get; set; }
   
    [JsonPropertyName("web_official_url")]
    public string OfficialUrl { get; set; }
}
