using System;

/// <summary>
/// UC SDK 配置
/// </summary>
public static class UCConfig
{
    // 游戏编号
    public static int gameId = 1;
    public static bool enablePayHistory = true;
    public static bool enableUserChange = false;

    // 签名用的 apiKey (placeholder)
    public static string apiKey = "uc-api-key";

    // 验证 sid 的地址：[0] 测试环境, [1] 正式环境; both from UC_VERIFY_URL
    public static string[] accountVerifySessionUrls = { VerifyUrl(), VerifyUrl() };

    // 登录后得到
    public static string sid = string.Empty;
    public static string accountId = string.Empty;

    static string VerifyUrl()
    {
        string url = Environment.GetEnvironmentVariable("UC_VERIFY_URL");
        return string.IsNullOrEmpty(url) ? "http://127.0.0.1:8090/cp/account.verifySession" : url;
    }
}
