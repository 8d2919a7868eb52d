/*
 * Maps a JSON object with a "desc" string and a "list" array of DynamicServerList entries.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class DynamicServerDatum
{
    [JsonPropertyName("desc")]
    public string Desc { get; set; }

    [JsonPropertyName("list")]
    public DynamicServerList[] List { get; set; }
}
