/*
 * Holds a single string read from the JSON key "detail".
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class DynamicConnectInfoDetail
{
    [JsonPropertyName("detail")]
    public string Detail { get; set; }
}
