/*
 * Reply type whose generic BaseDataDto payload is a RoutesDataRawDatum.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class RoutesDataRawDto : BaseDataDto<RoutesDataRawDatum>
{
}
