/*
 * Holds location details for an IP address, built either from a country pair or from an
 * IpInfoDatum.
 */
namespace JalreRix.Data.DTO;

public class IpInfo
{
    public IpInfo(string country, string countryCode)
    {
        Country = country;
        CountryCode = countryCode;
    }

    /// <summary>
    /// Copies the datum's Iso into CountryCode. The two-string constructor leaves City and Ip null.
    /// </summary>
    public IpInfo(IpInfoDatum data)
    {
        Country = data.Country;
        CountryCode = data.Iso;
        City = data.City;
        Ip = data.Ip;
    }
    public string City { get; set; }
    public string Country { get; set; }
    public string Ip { get; set; }
    private string _countryCode;
    /// <summary>
    /// Stores the raw code but reads back a flag image path: setting "DE" and then reading gives
    /// "/Resources/flags/DE.png".
    /// </summary>
    public string CountryCode
    {
        get => FormatCountryCode(_countryCode);
     set => _countryCode = value; 
    }
    private string FormatCountryCode(string countryCode)
    {
        return $"/Resources/flags/{countryCode}.png";
    }
}
