namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The outcome of a login: whether it passed, why not, and the operator it authenticated.
    /// </summary>
    public class AuthResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The authenticated operator; null when the operator is unknown.
        /// </summary>
        public LoginUser LoginUser { get; set; }
    }
}
