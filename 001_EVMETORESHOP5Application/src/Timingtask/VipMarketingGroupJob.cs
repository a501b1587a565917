/*
 * Quartz job that, when the VIP feature setting is on, runs the stored procedure
 * pr_vip_marketing_group_vip_fetch for every marketing group master row. It passes the fetched
 * rows to UpdateVipCount with the group's flow_id. The repository and settings service are created
 * once per job instance and shared by all groups in a run. Errors inside AutoCompute are logged
 * and end the loop, so groups after a failing one wait for the next run.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Vip;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// 每团定时抓取任务
    /// </summary>
    [DisallowConcurrentExecution()]
    public partial class VipMarketingGroupJob : IJob
    {
        private EvmetorRepository _repository;
        private ISysSettingService _sysSettingSrv;

        public VipMarketingGroupJob()
        {
            _repository = new EvmetorRepository();
            _sysSettingSrv = new SysSettingService();
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="context"></param>
        public void Execute(IJobExecutionContext context)
        {
            // Execute logs any exception instead of rethrowing it, so a failure does not propagate
            // to the scheduler.
            Logger.Debug("Quartz: Execute VipMarketingGroupJob.");
            try
            {
                AutoCompute();
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.ToString());
            }
        }

        /// <summary>
        /// 会员功能已开启
        /// </summary>
        /// <returns></returns>
        public bool IsVipFuncOn()
        {
            //判断是否开启vip功能
            bool vaFunc19 = !"0".Equals(_sysSettingSrv.GetSystemValByVarId("vafunc_19", "0"));
            // Only the exact value "0" means off; "1" or any other value counts as on.
            if (!vaFunc19)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 自动计算
        /// </summary>
        public bool AutoCompute()
        {
            bool result = false;

            //判断是否开启vip功能
            if (!IsVipFuncOn())
            {
                return result;
            }

            //获取计算组内会员数量语句
            StringBuilder sqlTemplate = new StringBuilder();
            // The procedure is called with named arguments, so each name must match a procedure
            // parameter, while their order does not matter.
            sqlTemplate.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sqlTemplate.Append("  @group_no=@group_no");
            sqlTemplate.Append(" ,@login_branch_no=@login_branch_no");
            sqlTemplate.Append(" ,@is_area_login=@is_area_login");
            sqlTemplate.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sqlTemplate.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sqlTemplate.Append(" ,@is_vip_only=@is_vip_only");
            sqlTemplate.Append(" ,@sale_flag=@sale_flag");
            sqlTemplate.Append(" ,@sale_id=@sale_id");
            sqlTemplate.Append(" ,@oper_id=@oper_id");
            sqlTemplate.Append(" ,@flag=@flag");
            try
            {
                // Master rows are loaded fully first, so the procedure calls below do not run
                // while a reader on this query is still open.
                List<t_vip_marketing_group_master> masterList = _repository.t_vip_marketing_group_master.ToList();

                //需要参照后台设置设为1，管理组内所有顾问设置为0
                string vipManageByArea = _sysSettingSrv.GetSystemValByVarId("vip_manage_by_area", "0");

                //进行会员团抓取修正，同时更新会员数量
                foreach (t_vip_marketing_group_master master in masterList)
                {
                    // A new parameter list is built for each group because a SqlParameter cannot
                    // belong to two commands. Apart from group_no and is_vip_manage_by_area, every
                    // value is fixed, including login branch "0000" and operator "1001".
                    List<SqlParameter> sqlParamList = new List<SqlParameter>();
                    sqlParamList.Add(new SqlParameter("@group_no", master.flow_id));
                    sqlParamList.Add(new SqlParameter("@login_branch_no", "0000"));
                    sqlParamList.Add(new SqlParameter("@is_area_login", "0"));
                    sqlParamList.Add(new SqlParameter("@is_vip_manage_by_area", vipManageByArea));
                    sqlParamList.Add(new SqlParameter("@current_branch_trade_type", "0"));
                    sqlParamList.Add(new SqlParameter("@is_vip_only", "0"));
                    sqlParamList.Add(new SqlParameter("@sale_flag", "0"));
                    sqlParamList.Add(new SqlParameter("@sale_id", string.Empty));
                    sqlParamList.Add(new SqlParameter("@oper_id", "1001"));
                    sqlParamList.Add(new SqlParameter("@flag", "1"));
                    var sqlVips = _repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(sqlTemplate.ToString(), sqlParamList.ToArray());
                    // ToList runs the deferred query here, before UpdateVipCount uses the rows.
                    var vips = sqlVips.ToList();
                    UpdateVipCount(master.flow_id,vips);
                }
                result = true;
            }
            catch (Exception ex)
            {
                // Any error skips the remaining groups and the method returns false.
                result = false;
                Logger.Debug(ex);
            }

            return result;
        }
    }
}
