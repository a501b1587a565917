namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	/// Members number from zero in declaration order, so reordering changes any stored integer
	/// values.
	/// </summary>
	public enum wxpay_trade_state
	{
		SUCCESS,
		REFUND,
		NOTPAY,
		CLOSED,
		REVOKED,
		USERPAYING,
		NOPAY,
		PAYERROR
	}
}
