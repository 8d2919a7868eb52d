using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class GuestTokenDutm
{
    [JsonPropertyName("token")]
    public string Token { get; set; }
}
