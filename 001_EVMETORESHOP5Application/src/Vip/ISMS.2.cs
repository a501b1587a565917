namespace EVMETOR.ESHOP5.Application.Vip
{
    public interface ISMS
    {
        /// <summary>
        /// Implementations must assign msg before returning normally, as C# requires for out
        /// parameters.
        /// </summary>
        bool Send(SMSInfo info,out string msg);
        bool Send(string url);
    }
}
