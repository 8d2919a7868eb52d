/*
 * Raw routes payload: the encrypted route list string plus an integer array read from
 * "random_intervals".
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class RoutesDataRawDatum
{
    /// AES-GCM加密后的路由列表（Base64）
    [JsonPropertyName("list")]
    public string List { get; set; }

    [JsonPropertyName("random_intervals")]
    public int[] RandomIntervals { get; set; }
}
