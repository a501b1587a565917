using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// Operators.
    /// </summary>
    public interface IOperService
    {
        /// <summary>
        /// The operator, or null when there is none with this id.
        /// </summary>
        t_sys_operator GetOperator(string operId);
    }
}
