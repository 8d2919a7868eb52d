/*
 * Describes a server to connect to, with address, port, credentials, country and ServerType,
 * exposed mostly as public fields.
 */
namespace JalreRix.Data.DTO;

public class ConnectionInfo
{
    public string id;
    public string server;
    public int port;
    public string method;
    public string pass;
    public string countryCode;
    public string countryName;
    public ServerType type;
    public string userName;
    /// <summary>
    /// These wrap the public fields, so writing either the property or the field changes the same
    /// stored value.
    /// </summary>
    public string CountryCode { get => countryCode; set => countryCode = value; }
    public string CountryName { get => countryName; set => countryName = value; }
    /// <summary>
    /// Built on each read. For example, countryCode "JP" gives "/Resources/flags/JP.png".
    /// </summary>
    public string CountryFlag => "/Resources/flags/" + countryCode + ".png";

    public ConnectionInfo(string id, string server, int port, string method, string pass, string countryCode, string countryName, ServerType serverType)
    {
        this.id = id;
        this.server = server;
        this.port = port;
        this.method = method;
        this.pass = pass;
        this.countryCode = countryCode;
        this.countryName = countryName;
        this.type = serverType;
    }

    /// <summary>
    /// Takes userName instead of id and method, so those two fields stay null.
    /// </summary>
    public ConnectionInfo(string server, int port, string userName, string pass, string countryCode, string countryName, ServerType serverType)
    {
        this.server = server;
        this.port = port;
        this.userName = userName;
        this.pass = pass;
        this.countryCode = countryCode;
        this.countryName = countryName;
        this.type = serverType;
    }
}
