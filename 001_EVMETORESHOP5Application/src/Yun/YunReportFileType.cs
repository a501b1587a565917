namespace EVMETOR.ESHOP5.Application.Yun
{
    /// <summary>
    /// GridJson is 0 and PrintJson is 1, taken from declaration order.
    /// </summary>
    public enum YunReportFileType
    {
        GridJson,
        PrintJson
    }
}
