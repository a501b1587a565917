using System.Data;

namespace EVMETOR.ISHOP4.WEBSERVICE
{
    /// <summary>
    /// Operators (t_sys_operator), their roles (t_sys_role; area_flag '1' for an area role), the
    /// functions granted to a role (t_sys_role_grant) and the branches they work at.
    /// </summary>
    public partial class PosServiceBll
    {
        /// <summary>
        /// The operator operId with the name of the role; when branchNo is given, only if the
        /// operator belongs to its unit (its first 4 characters) or to the head office.
        /// </summary>
        public DataTable GetCashierInfo(string operId, string branchNo)
        {
            string sql = @"SELECT o.oper_id, o.oper_name, o.branch_no, o.role_id, r.role_name
FROM t_sys_operator o LEFT JOIN t_sys_role r ON r.role_id = o.role_id WHERE o.oper_id = @oper_id";
            if (!string.IsNullOrEmpty(branchNo))
            {
                sql += " AND (LEFT(o.branch_no, 4) = '0000' OR LEFT(o.branch_no, 4) = LEFT(@branch_no, 4))";
            }
            return Query(sql, P("@oper_id", operId), P("@branch_no", branchNo));
        }

        /// <summary>
        /// The open branches the operator may work at: those of the operator's unit, or every one
        /// for a head-office operator; none for an unknown operator.
        /// </summary>
        public DataTable GetBranchByOperId(string operId)
        {
            return Query(@"SELECT b.branch_no, b.branch_name, b.trade_type FROM t_bd_branch_info b, t_sys_operator o
WHERE o.oper_id = @oper_id AND ISNULL(b.IsClose, '0') <> '1'
    AND (LEFT(o.branch_no, 4) = '0000' OR LEFT(b.branch_no, 4) = LEFT(o.branch_no, 4))
ORDER BY b.branch_no", P("@oper_id", operId));
        }

        /// <summary>
        /// The functions granted to the operator's role.
        /// </summary>
        public DataTable GetGrantByOperId(string operId)
        {
            return Query(@"SELECT g.func_id FROM t_sys_role_grant g, t_sys_operator o
WHERE o.oper_id = @oper_id AND g.role_id = o.role_id ORDER BY g.func_id", P("@oper_id", operId));
        }

        /// <summary>
        /// Whether the operator's role is an area role.
        /// </summary>
        public bool IsAreaRoleByOperId(string operId)
        {
            return Scalar(@"SELECT 1 FROM t_sys_operator o, t_sys_role r
WHERE o.oper_id = @oper_id AND r.role_id = o.role_id AND r.area_flag = '1'", P("@oper_id", operId)) != null;
        }
    }
}
