/*
 * Closes BaseDataDto over GuestTokenDatum, so "data" deserializes into that type.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class GuestTokenData : BaseDataDto<GuestTokenDatum>
{
}
