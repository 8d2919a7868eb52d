/*
 * BaseDataDto typed with IpInfoDatum, declaring no members of its own.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class IpInfoDto : BaseDataDto<IpInfoDatum>
{
}
