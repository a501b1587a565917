namespace EVMETOR.ESHOP5.Application.Vip
{
	public interface ISMS
	{
		bool Send(string url);
		/// <summary>
		/// Reports success as a bool and hands back a status text through msg.
		/// </summary>
		bool Send(SMSInfo info, out string msg);
	}
}
