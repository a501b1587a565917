namespace EVMETOR.ESHOP5.Application.Vip
{
	/// <summary>
	/// wxpay 交易状态
	/// Members number from zero in declaration order, so reordering changes any stored integer
	/// values.
	/// </summary>
	public enum wxpay_trade_state
	{
		/// <summary>
		/// No explicit values, so the default is SUCCESS (zero); reordering members changes their
		/// numbers.
		/// </summary>
		//支付成功
		SUCCESS,
		//转入退款
		REFUND,
		//未支付
		NOTPAY,
		//已关闭
		CLOSED,
		//已撤销（刷卡支付）
		REVOKED,
		//用户支付中
		USERPAYING,
		//未支付（输入密码或确认支付超时）
		NOPAY,
		//支付失败(其他原因，如银行返回失败)
		PAYERROR
	}
}
