/*
 * Maps the group master by its key only; flow_id is generated by the database on insert, so any
 * value set before the insert is not written.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Member marketing group (会员团).
    /// </summary>
    public class t_vip_marketing_group_master
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int flow_id { get; set; }
    }
}
