/*
 * Closes BaseDataDto over UserDataDatum, so "data" deserializes into that type.
 */
namespace JalreRix.Data.DTO;

public class UserDataDto: BaseDataDto<UserDataDatum>
{
}
