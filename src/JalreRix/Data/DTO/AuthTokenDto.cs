/*
 * Closes BaseDataDto over AuthTokenDatum, so "data" deserializes into that type.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class AuthTokenDto : BaseDataDto<AuthTokenDatum>
{
}
