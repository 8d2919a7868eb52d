/*
 * BaseDataDto typed with DeviceInfoDatum, declaring no members of its own.
 */
using System.Text.Json.Serialization;

namespace JalreRix.Data.DTO;

public class DeviceInfoDto : BaseDataDto<DeviceInfoDatum>
{
}
