namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// The facts of a login that the programs keep for its session: the trade version and the
    /// granted soft lock.
    /// </summary>
    public class GlobalVar
    {
        public string TradeVersion { get; set; }

        public string LockKey { get; set; }

        public string LockSerialNo { get; set; }

        /// <summary>
        /// The licensee fields (LoginUser.LockUserMessage split at tabs); index 6 is the client
        /// number.
        /// </summary>
        public string[] ArrLockUser { get; set; }
    }
}
