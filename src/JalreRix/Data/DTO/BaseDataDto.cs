/*
 * Generic envelope that adds a typed "data" field to BaseDto's members.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class BaseDataDto<T> : BaseDto
{
    [JsonPropertyName("data")]
    public T Data { get; set; }
}
