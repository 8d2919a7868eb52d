/*
 * Reads the single JSON property "token" into Token; a missing property leaves null.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class AuthTokenDatum
{
    [JsonPropertyName("token")]
    public string Token { get; set; }
}
