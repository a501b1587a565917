/*
 * Trace categories take one bit each, so they combine with |, as VIP | PAY does; ALL, 2^28−1, sets
 * every defined bit.
 */
using System.Web;
using JalviNo.eShop.FrameWorkLib;

using System.Web.Http.Controllers;
using System.Net.Http;
using JalviNo.eShop.PosModel;

namespace EVMETOR.ESHOP5.PosApi
{
	/// <summary>
	/// 监控等级
	/// </summary>
	public enum TraceLevel
	{
		NONE = 0,
		KeyPoint = 0x02,
		ITEM = 4,
		VIP = 8,
		PAY = 16,
		WOrder = 32,
		PX = 64,
		Prc = 128,
		Pick = 256,
		Sheet = 512,
		Sys = 1024,
		Upload = 2048,
		Download = 4096,
		Other = 8192,
		ALL = 268435455
	}

	
}
