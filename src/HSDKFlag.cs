public class HSDKFlag
{
    /* Message sent from platform*/

    // MessageKey: Status
    public const string MSG_STATUS_KEY = "STATUS";
    /// <summary>
    /// Status values that come with MSG_STATUS_KEY; Error pairs with a REASON such as Cancel or
    /// Timeout.
    /// </summary>
    public const string MSG_STATUS_OK = "OK";
    public const string MSG_STATUS_ERROR = "Error";

    // callback为对应每次sdk请求接口时的唯一标识
    public const string MSG_ID_KEY = "ID";

    // 当前的渠道，目前支持
    // PC/UC/360/0918/BAIDU/WDJ/XIAOMI/TAOBAO/2233/APPLE/OPPO/VIVO/HUAWEI/YYB/CMCC
    // 国内包不会是 IOS/NATIVE    国际包不包含渠道类型有 IOS/NATIVE
    public const string MSG_CHANNEL_KEY = "CHANNEL";

    // REASON（原因） 字段
    public const string MSG_REASON_KEY = "REASON";
    // 主动 (STATUS = Error 或者 QUIT)   
    public const string MSG_REASON_CANCEL = "Cancel";
    // 没有响应 (STATUS = Error)   
    public const string MSG_REASON_TIMEOUT = "Timeout";

    // 渠道账号ID OPENID
    public const string MSG_USER_OPENID_KEY = "OPENID";
    // 昵称 NAME
    public const string MSG_USER_NAME_KEY = "NAME";
    // 头像地址 URL
    public const string MSG_USER_URL_KEY = "URL";
    // 用户登录中心所需token DATA
    public const string MSG_USER_DATA_KEY = "DATA";
}
