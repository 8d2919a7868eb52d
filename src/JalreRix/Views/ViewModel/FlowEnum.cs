namespace JalreRix.Views.ViewModel
{
    /// <summary>
    /// 注册流程阶段枚举
    /// 定义了用户注册过程中的不同阶段
    /// </summary>
    public enum SigninPhase
    {
        /// <summary>
        /// Register is value zero, so it is the default SigninPhase of any unset field.
        /// </summary>
        Register,        // 注册阶段
        VerifyEmail,     // 邮箱验证阶段
        CreatePassword,  // 创建密码阶段
        Signin,          // 登录阶段
        ForgetPassword,  // 忘记密码阶段
        Captcha,
        ResetPassword,
    }

    /// <summary>
    /// 标签页类型枚举 (TabType)
    /// </summary>
    public enum TabType
    {
        /// <summary>
        /// None is the default TabType.
        /// </summary>
        None,
        Setting,
        FAQ,
        About,
        Feedback,
    }
}
