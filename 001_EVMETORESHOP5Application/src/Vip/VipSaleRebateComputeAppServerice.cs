/*
 * Handles the per-branch steps of the sale rebate. GetBranchList pages branches that still have
 * member consumption records without a computation, and ComputeBranch runs the compute procedure
 * for one branch. GetBranchRebateList pages branches with computed rows at rebate_status '0', and
 * RebateBranch runs the save procedure for one branch. Both list queries fill one CTE template
 * with a filter and then either a page select or a count, and both limit branches by the
 * operator's grants. GetRebateRuleByKeys reads setting values by id.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipSaleRebateComputeAppServerice : BaseAppService
    {
        public List<RebateComputeBranchDTO> GetBranchList(string currentOperId, string CurrentBranchNo, string branchNo, int page_index, int page_size, string currentAreaNo, string currentBranchTradeType, bool isAreaLogin, ref int count)
        {
            // The branch filter is a prefix match on the number or the name. Page 2 of size 20 gives
            // rows 21 to 40.
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@branchNo", SqlDbType.VarChar){Value=branchNo+"%"},
                new SqlParameter("@start_number", SqlDbType.Int){Value = (page_index- 1) * page_size +1},
                new SqlParameter("@end_number", SqlDbType.Int){Value = page_index * page_size },
            };
            // The CTE counts, per branch, the account rows that meet all of these: oper_type '0'
            // or '2', one of two consumption descriptions, not yet in t_vip_rebate_sale_compute,
            // dated no earlier than the sale_vip_rebate setting of branch 0000, and flow_id above
            // the branch's rebate_break flow_id (0 when that setting is missing). min(flow_id)
            // gives the first pending flow, {0} takes the extra filter and {1} the final select.
            string sql = @"with T as(select ROW_NUMBER() over(order by a.branch_no desc) as rows,
		    a.branch_no,b.branch_name,COUNT(1) as num,min(a.flow_id) as flow_id from t_rm_vip_acclist a  left join t_bd_branch_info b on a.branch_no=b.branch_no
			where  (oper_type='2' or oper_type='0')  and not exists (select 1 from t_vip_rebate_sale_compute where flow_no=a.flow_no)
			and ope_date>=(select oper_date from t_vip_rebate_system_set where sys_var_id='sale_vip_rebate' and branch_no='0000')
			and flow_id>isnull((select isnull(flow_id,0) from t_vip_rebate_system_set where sys_var_id='rebate_break' and branch_no=a.branch_no),0)
			and (oper_des='会员消费积分' or oper_des='会员消费') {0}
			group by a.branch_no,b.branch_name){1}";
            StringBuilder sbWhere = new StringBuilder();
            sbWhere.Append(" and (a.branch_no like @branchNo or b.branch_name like @branchNo )");
            // A login at branch 0000 without area login sees every branch. Any other login only
            // sees rows whose first four characters of branch_no are among its granted branches,
            // and with no grant the 1=2 clause returns nothing.
            if (CurrentBranchNo != "0000" || (CurrentBranchNo == "0000" && isAreaLogin != false))
            {
                var strBranchs = GetGrantBranch(currentOperId, CurrentBranchNo, isAreaLogin, currentAreaNo, false);
                if (!string.IsNullOrEmpty(strBranchs))
                {
                    //兼容旧版分门店的情况
                    if (currentBranchTradeType == "1")
                    {
                        // For trade type "1" the grant value is matched against branch_header as
                        // well as against a branch of trade_type '1' with that number.
                        sbWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchs + " or (trade_type = '1' and branch_no =" + strBranchs + ") )");
                    }
                    else
                    {
                        sbWhere.Append(" AND left(b.branch_no,4) IN(" + strBranchs + ")");
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

            //构造数据SQL
            string strDataSelect = "select * from T where T.rows between @start_number and @end_number";
            // Both statements come from the same template, so the count and the page always use
            // the same filter.
            string strSQLData = string.Format(sql, sbWhere.ToString(), strDataSelect);
            //构造总数SQL
            string strCountSelect = "select count(1) from T";
            string strSQLCount = string.Format(sql, sbWhere.ToString(), strCountSelect);
            //查询总记录数
            count = Repository.Database.SqlQuery<int>(strSQLCount, param).FirstOrDefault();
            // A SqlParameter can belong to only one command at a time, so the page query gets
            // clones of the parameters the count query already used.
            var query = Repository.Database.SqlQuery<RebateComputeBranchDTO>(strSQLData, param.Select(x => ((ICloneable)x).Clone()).ToArray()).ToList();
            return query;
        }

        public bool ComputeBranch(string branchNo, decimal flow_id, int compute_count)
        {
            int num = 0;
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@flow_id", SqlDbType.Decimal){Value = flow_id},
                new SqlParameter("@branch_no", SqlDbType.VarChar,6){Value =branchNo},
                new SqlParameter("@num", SqlDbType.Int){Value = num},
                new SqlParameter("@compute_count", SqlDbType.Int){Value = compute_count}
            };
            // @num has to be marked as output before the call, or the procedure's value would not
            // come back in param[2].Value.
            param[2].Direction = ParameterDirection.Output;
            Repository.Database.ExecuteSqlCommand("exec pr_vip_rebate_plan_compute @flow_id,@branch_no,@num output,@compute_count", param);
            int flag = EVMETOR.Common.SIString.TryInt(param[2].Value);
            return flag == 1;
        }

        /// <summary>
        /// Uses the same paging and grant filter as GetBranchList, but over
        /// t_vip_rebate_sale_compute rows with rebate_status '0', and counts distinct card_id per
        /// branch.
        /// </summary>
        public List<RebateComputeBranchDTO> GetBranchRebateList(string currentOperId, string CurrentBranchNo, string branchNo, int page_index, int page_size, string currentAreaNo, string currentBranchTradeType, bool isAreaLogin, ref int count)
        {
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@branchNo", SqlDbType.VarChar){Value=branchNo+"%"},
                new SqlParameter("@start_number", SqlDbType.Int){Value = (page_index- 1) * page_size +1},
                new SqlParameter("@end_number", SqlDbType.Int){Value = page_index * page_size },
            };
            string sql = @"with T as(select ROW_NUMBER() over(order by a.branch_no desc) as rows,
		    a.branch_no,b.branch_name,COUNT(distinct card_id) as num from t_vip_rebate_sale_compute a  left join t_bd_branch_info b on a.branch_no=b.branch_no
			where rebate_status='0' {0}
			group by a.branch_no,b.branch_name){1}";
            StringBuilder sbWhere = new StringBuilder();
            sbWhere.Append(" and (a.branch_no like @branchNo or b.branch_name like @branchNo )");
            if (CurrentBranchNo != "0000" || (CurrentBranchNo == "0000" && isAreaLogin != false))
            {
                var strBranchs = GetGrantBranch(currentOperId, CurrentBranchNo, isAreaLogin, currentAreaNo, false);
                if (!string.IsNullOrEmpty(strBranchs))
                {
                    //兼容旧版分门店的情况
                    if (currentBranchTradeType == "1")
                    {
                        sbWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + strBranchs + " or (trade_type = '1' and branch_no =" + strBranchs + ") )");
                    }
                    else
                    {
                        sbWhere.Append(" AND left(b.branch_no,4) IN(" + strBranchs + ")");
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

            //构造数据SQL
            string strDataSelect = "select * from T where T.rows between @start_number and @end_number";
            string strSQLData = string.Format(sql, sbWhere.ToString(), strDataSelect);
            //构造总数SQL
            string strCountSelect = "select count(1) from T";
            string strSQLCount = string.Format(sql, sbWhere.ToString(), strCountSelect);
            //查询总记录数
            count = Repository.Database.SqlQuery<int>(strSQLCount, param).FirstOrDefault();
            var query = Repository.Database.SqlQuery<RebateComputeBranchDTO>(strSQLData, param.Select(x => ((ICloneable)x).Clone()).ToArray()).ToList();
            return query;
        }

        public bool RebateBranch(string currentOperId, string branchNo, int rebate_count)
        {
            int num = 0;
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@branch_no", SqlDbType.VarChar,6){Value =branchNo},
                new SqlParameter("@inoper_id", SqlDbType.VarChar,6){Value =currentOperId},
                new SqlParameter("@num", SqlDbType.Int){Value = num},
                new SqlParameter("@rebate_count", SqlDbType.Int){Value = rebate_count}
            };
            param[2].Direction = ParameterDirection.Output;
            Repository.Database.ExecuteSqlCommand("exec pr_vip_rebate_plan_save @branch_no,@inoper_id,@num output,@rebate_count", param);
            int flag = EVMETOR.Common.SIString.TryInt(param[2].Value);
            return flag == 1;
        }

        /// <summary>
        /// Returns id/value pairs from t_vip_rebate_system_set for the given keys, and a key with
        /// no row is simply absent. An empty list returns at once without a query, while a null
        /// list throws inside the try and is logged and rethrown.
        /// </summary>
        public List<RebateRuleResponse> GetRebateRuleByKeys(List<string> keys)
        {
            var rebates = new List<RebateRuleResponse>();
            try
            {
                if (keys.Count == 0)
                {
                    return rebates;
                }
                // Each key gets its own parameter: keys "a" and "b" give @key0 and @key1 and the
                // clause in (@key0,@key1). A null key is sent as an empty string.
                SqlParameter[] sqlPara = keys.Select((key, i) => new SqlParameter("@key" + i, SqlDbType.VarChar) { Value = key ?? string.Empty }).ToArray();
                var sqlWhere = new StringBuilder();
                sqlWhere.Append(" SELECT sys_var_id AS id,sys_var_value AS value FROM t_vip_rebate_system_set ");
                sqlWhere.Append(" where sys_var_id in (" + string.Join(",", sqlPara.Select(p => p.ParameterName)) + ") ");
                var data = Repository.Database.SqlQuery<RebateRuleResponse>(sqlWhere.ToString(), sqlPara).ToList();
                if (data.Count > 0)
                {
                    rebates.AddRange(data);
                }
                return rebates;
            }
            catch (Exception e)
            {
                EVMETOR.ESHOP5.Common.Logger.Error("GetRebateRuleByKeys ex: ", e);
                throw e;
            }
        }
    }
}
