/*
 * Enumerates three application languages: zh_cn, en_us and zh_hk.
 */
namespace JalreRix.Data
{
    public enum AppLanguage
    {
        zh_cn,
        en_us,
        zh_hk
    }
}
