namespace EVMETOR.ESHOP5.Application.Vip
{
	public interface ISMS
	{
		bool Send(string url);
		/// <summary>
		/// Reports success as a bool and hands back a status text through msg.
		/// Implementations must assign msg before returning normally, as C# requires for out
		/// parameters.
		/// </summary>
		bool Send(SMSInfo info, out string msg);
	}
}
