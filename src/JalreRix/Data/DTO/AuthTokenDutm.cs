using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class AuthTokenDutm
{
    [JsonPropertyName("token")]
    public string Token { get; set; }
}
