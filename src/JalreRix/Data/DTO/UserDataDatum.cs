/*
 * Maps vip_level to an int, and vip_expire_time and email to strings; the expiry time is kept as
 * unparsed text.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class UserDataDatum
{
    [JsonPropertyName("vip_level")]
    public int VipLevel { get; set; }

    [JsonPropertyName("vip_expire_time")]
    public string VipExpireTime { get; set; }

    [JsonPropertyName("email")]
    public string Email { get; set; }
}
