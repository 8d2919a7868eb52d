/*
 * Holds a single integer read from the JSON key "status".
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class CheckEmailDatum
{
    [JsonPropertyName("status")]
    public int Status { get; set; }
}
