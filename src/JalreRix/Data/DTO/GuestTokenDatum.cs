/*
 * Reads the JSON property "token" into Token, the same shape as AuthTokenDatum.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class GuestTokenDatum
{
    [JsonPropertyName("token")]
    public string Token { get; set; }
}
