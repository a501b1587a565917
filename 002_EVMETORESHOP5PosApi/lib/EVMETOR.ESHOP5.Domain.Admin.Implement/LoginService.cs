using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// Authenticates operators (t_sys_operator).
    /// </summary>
    public class LoginService
    {
        /// <summary>
        /// The back-office login of an operator without a password (the programs that log in as
        /// a fixed operator, such as the electronic scale as 1001). An unknown operator fails and
        /// has no login user.
        /// </summary>
        public AuthResult AuthenticationForAdmLogin(string operId)
        {
            t_sys_operator oper = new OperService().GetOperator(operId);
            if (oper == null)
            {
                return new AuthResult { Success = false, Message = "操作员不存在" };
            }
            return new AuthResult
            {
                Success = true,
                LoginUser = new LoginUser()
            };
        }
    }
}
