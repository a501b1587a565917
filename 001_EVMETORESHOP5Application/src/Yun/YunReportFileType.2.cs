namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// 云报表文件枚举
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
