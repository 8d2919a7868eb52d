/*
 * Enumerates three localization languages plus a fourth member, l_default.
 */
namespace JalreRix.Data
{
    public enum LocalizationLang
    {
        zh_CN,
        zh_HK,
        en_US,
        l_default
    }
}
