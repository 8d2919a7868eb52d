/*
 * Plain list item with a title, country code and selection flag, and no JSON attributes.
 */
namespace JalreRix.Data.DTO;

public class ServerItemData
{
    public string title { get; set; }

    public string countryCode { get; set; }


    public bool isSelect { get; set; }
}
