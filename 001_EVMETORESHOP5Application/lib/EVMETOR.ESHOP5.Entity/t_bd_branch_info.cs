using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Branch (机构). Head branches have 4-character numbers; the head office is "0000".
    /// </summary>
    public class t_bd_branch_info
    {
        [Key]
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// Branch class; its leading characters are the area.
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// Kind of branch, e.g. "1" chain unit, "5" department of a branch.
        /// </summary>
        public string trade_type { get; set; }

        /// <summary>
        /// The head branch this branch reports to, "0000" for the head office.
        /// </summary>
        public string branch_header { get; set; }

        /// <summary>
        /// "1": closed.
        /// </summary>
        public string IsClose { get; set; }

        public string apply_branch_no { get; set; }

        public string branch_man { get; set; }

        public string branch_tel { get; set; }

        /// <summary>
        /// "1": the branch's reports show supplier columns.
        /// </summary>
        public string is_sup_visible { get; set; }
    }
}
