/*
 * Names each cloud operation that IApiCloudService.CallApiAsync can be asked to perform.
 */
namespace DrareVia.Core.Utils
{
    public enum CloudAction
    {
        Sync,
        CopyToCloud,
        List,
        Delete,
        GetUserInfo,
        CheckUserInfo,
        VerifyAccount,
        Rename,
        Telemetry,
        SaveSettings,
        DeleteUserData
    }
}
