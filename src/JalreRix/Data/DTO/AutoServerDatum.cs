/*
 * Holds a single string read from the JSON key "info".
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class AutoServerDatum
{
    [JsonPropertyName("info")]
    public string Info { get; set; }
}
