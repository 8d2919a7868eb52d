/*
 * Declares enums for the build environment and for the result of a check, whose members cover
 * success, expiry, timeout, data and failure cases.
 */
namespace JalreRix.Data
{
    public enum AppEnvironment
    {
        release,
        dev
    }
    public enum CheckResult
    {
        None,
        /// <summary>
        /// 成功
        /// </summary>
        Success,
        /// <summary>
        /// 高级版本已过期
        /// </summary>
        PremiumExpired,
        FreeTimeOut,
        InternalError,
        CheckFailed,
        FreeDataRunOut,
        NotSupport
    }
}
