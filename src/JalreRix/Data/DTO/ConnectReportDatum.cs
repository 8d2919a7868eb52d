/*
 * JSON payload mapping connect_id, interval, remain, status and vip_expire_time; the expiry time
 * stays a string and is not parsed here.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class ConnectReportDatum
{
    [JsonPropertyName("connect_id")]
    public string ConnectId { get; set; }

    [JsonPropertyName("interval")]
    public long Interval { get; set; }
  
    [JsonPropertyName("remain")]
    public long Remain { get; set; }
   
    [JsonPropertyName("status")]
    public long Status { get; set; }
   
    [JsonPropertyName("vip_expire_time")]
    public string VipExpireTime { get; set; }
}
