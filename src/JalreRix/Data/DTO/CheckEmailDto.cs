/*
 * Reply type whose generic BaseDataDto payload is a CheckEmailDatum.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class CheckEmailDto : BaseDataDto<CheckEmailDatum>
{
}
