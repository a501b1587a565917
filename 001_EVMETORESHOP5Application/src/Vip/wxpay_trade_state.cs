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
        SUCCESS,//支付成功

        REFUND,//转入退款

        NOTPAY,//未支付

        CLOSED,//已关闭

        REVOKED,//已撤销（刷卡支付）

        USERPAYING,//用户支付中

        NOPAY,//未支付（输入密码或确认支付超时）

        PAYERROR,//支付失败(其他原因，如银行返回失败)
    }
}
