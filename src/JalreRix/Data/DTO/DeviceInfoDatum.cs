/*
 * Maps the JSON keys cooldown, packsize and remain to long properties, each defaulting to zero
 * when its key is absent.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class DeviceInfoDatum
{
    [JsonPropertyName("cooldown")]
    public long Cooldown { get; set; }
  
    /// 免费流量大小（单位M v 1.0.0+）
    [JsonPropertyName("packsize")]
    public long Packsize { get; set; }
   
    /// 剩余未用免费流量大小（单位M v 1.0.0+）
    [JsonPropertyName("remain")]
    public long Remain { get; set; }
}
