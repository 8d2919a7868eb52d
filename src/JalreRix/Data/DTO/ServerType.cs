/*
 * Defines two server kinds with explicit values 1 and 2, so 0 matches no member.
 */
using JalreRix.Components.Proxy;
using System.Text.Json.Serialization;
namespace JalreRix.Data.DTO
{
    public enum ServerType
    {
        Static = 1,
        Dynamic = 2
    }
}
