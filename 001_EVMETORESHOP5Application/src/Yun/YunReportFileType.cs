namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// 云报表文件枚举
    /// GridJson is 0 and PrintJson is 1, taken from declaration order.
    /// </summary>
    public enum YunReportFileType
    {
        /// <summary>
        /// 云报表grid
        /// </summary>
        GridJson,

        /// <summary>
        /// 云报表打印
        /// </summary>
        PrintJson
    }
}
