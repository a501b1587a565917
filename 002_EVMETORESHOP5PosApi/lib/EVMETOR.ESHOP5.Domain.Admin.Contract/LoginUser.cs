namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The operator a login authenticated, with the licence facts the login gathers.
    /// </summary>
    public class LoginUser
    {
        /// <summary>
        /// The product's trade version (the database version).
        /// </summary>
        public string TradeVersion { get; set; }

        /// <summary>
        /// The number of the granted soft lock.
        /// </summary>
        public string LockKey { get; set; }

        public string LockSerialNo { get; set; }

        /// <summary>
        /// The licensee, tab separated: customer, agent, area, purchase date, register date, "",
        /// client number, branch number.
        /// </summary>
        public string LockUserMessage { get; set; }
    }
}
