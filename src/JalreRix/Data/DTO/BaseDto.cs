/*
 * Shared reply fields read from JSON: numeric "code" and text "msg".
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class BaseDto
{
    [JsonPropertyName("code")]
    public int Code { get; set; }

    [JsonPropertyName("msg")]
    public string Msg { get; set; }
}
