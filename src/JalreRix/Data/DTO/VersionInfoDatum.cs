/*
 * Version data read from JSON: a version string and a url string.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class VersionInfoDatum
{
    [JsonPropertyName("version")]
    public string Version { get; set; }

    [JsonPropertyName("url")]
    public string Url { get; set; }
}
