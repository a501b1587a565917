using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Operator (login user).
    /// </summary>
    public class t_sys_operator
    {
        [Key]
        public string oper_id { get; set; }

        /// <summary>
        /// Branch the operator belongs to.
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// "1": super user, not limited to the head office's granted branches.
        /// </summary>
        public string super_grant_flag { get; set; }

        /// <summary>
        /// "1": may see the stock of the login branch.
        /// </summary>
        public string stock_flag { get; set; }

        /// <summary>
        /// "1": may see the stock of other branches.
        /// </summary>
        public string other_stock_flag { get; set; }
    }
}
