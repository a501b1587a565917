using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Member level (会员级别).
    /// </summary>
    public class t_rm_vip_type
    {
        [Key]
        public string type_id { get; set; }

        public string type_name { get; set; }

        public string saving_flag { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// Area of the level, or "ALL".
        /// </summary>
        public string branch_clsno { get; set; }
    }
}
