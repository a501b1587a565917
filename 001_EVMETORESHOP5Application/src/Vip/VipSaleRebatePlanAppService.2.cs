using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Security.AccessControl;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Application service for rebate plans. A plan is a master row plus branch, range and exclude
    /// rows that share its plan_no, and all of them are written together in one transaction.
    /// </summary>
    public class VipSaleRebatePlanAppService : EVMETOR.ESHOP5.Application.Core.BaseInfoAppService<VipSaleRebatePlanDTO, VipSaleRebatePlanDetailDTO, t_vip_rebate_plan_master>
    {
        protected EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv;
        protected EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService _sysSet;

        public VipSaleRebatePlanAppService()
            : base()
        {
            _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
            _sysSet = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        }

        //查询会员级别
        public List<VipTypeDTO> QueryVipTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin, bool isShowAllOption = false)
        {
            List<Expression<Func<t_rm_vip_type, bool>>> lstWhere = new List<Expression<Func<t_rm_vip_type, bool>>>();

            // query must not be null. A blank query adds no text filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // The text is matched anywhere in the type id or the name.
                lstWhere.Add(e => e.type_id.Contains(query.Trim()) || e.type_name.Contains(query.Trim()));
            }

            // Only levels with saving_flag "1" are listed.
            lstWhere.Add(e => e.saving_flag == "1");
            IQueryable<t_rm_vip_type> query2 = this.Repository.Query(lstWhere, e => e.type_id, true, pageIndex, pageSize, out total);

            IQueryable<VipTypeDTO> dtoquery2 = query2.Select(e => new VipTypeDTO
            {
                id = e.type_id,
                name = e.type_name.Trim(),
                memo=e.memo
            });

            // The "ALL" option is added after paging, so a page can hold one more entry than
            // pageSize (a pageSize of 10 gives up to 11). total does not count this entry.
            if (isShowAllOption)
            {
                List<VipTypeDTO> results = new List<VipTypeDTO>();

                results.AddRange(dtoquery2.ToList());
                if (!string.IsNullOrEmpty(query))
                {
                    // The option is offered when the trimmed query is part of "ALL": "a", "L",
                    // "ll" and "all" all match. A query of only spaces trims to empty and matches
                    // too.
                    if ("ALL".Contains(query.Trim().ToUpper()))
                    {
                        results.Insert(0, new VipTypeDTO { id = "ALL", name = "ALL" });
                    }
                }
                else
                {
                    results.Insert(0, new VipTypeDTO { id = "ALL", name = "ALL" });
                }

                return results;
            }
            else
            {
                return dtoquery2.ToList();
            }
        }

        //查询会员级别
        public List<VipTypeDTO> QueryVipTypeById(string id, string currentAreaNo = null, bool isShowAllOption = false)
        {
            // A blank id returns null rather than an empty list. id must not be null.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            List<Expression<Func<t_rm_vip_type, bool>>> lstWhere = new List<Expression<Func<t_rm_vip_type, bool>>>();

            // When an area is given, the area's own levels are used if it has any; otherwise only
            // levels marked "ALL" are used. Area codes are compared case-insensitively.
            if (!string.IsNullOrEmpty(currentAreaNo))
            {
                Expression<Func<t_rm_vip_type, bool>> qAreaForShop = e => e.branch_clsno.ToUpper() != "ALL" && e.branch_clsno.ToUpper() == currentAreaNo.ToUpper();
                if (this.Repository.t_rm_vip_type.Count(qAreaForShop) > 0)
                {
                    lstWhere.Add(qAreaForShop);
                }
                else
                {
                    lstWhere.Add(t => t.branch_clsno.ToUpper() == "ALL");
                }
            }
            // This is a containment match, so an id of "1" also returns "01" and "10".
            lstWhere.Add(t => t.type_id.Contains(id.Trim()));
            lstWhere.Add(e => e.saving_flag == "1");

            IQueryable<t_rm_vip_type> query2 = this.Repository.t_rm_vip_type.Select(o => o);
            foreach (var whereItem in lstWhere)
            {
                query2 = query2.Where(whereItem);
            }

            IQueryable<VipTypeDTO> dtoquery2 = query2. OrderBy(o => o.type_id)
                           .Select(o => new VipTypeDTO
                           {
                               id = o.type_id,
                               name = o.type_name.Trim(),
                               memo=o.memo
                           });

            if (isShowAllOption)
            {
                List<VipTypeDTO> results = new List<VipTypeDTO>();

                results.AddRange(dtoquery2.ToList());
                // Unlike QueryVipTypes, the "ALL" option is added only when the id is part of
                // "ALL", and never for a blank id.
                if (!string.IsNullOrEmpty(id) && "ALL".Contains(id.Trim().ToUpper()))
                {
                    results.Insert(0, new VipTypeDTO { id = "ALL", name = "ALL" });
                }

                return results;
            }
            else
            {
                return dtoquery2.ToList();
            }

        }

        protected override void BeforeInsert(t_vip_rebate_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            // This runs after the base call, so the creator and time set here are the ones that
            // get stored.
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        public override VipSaleRebatePlanDetailDTO QueryEntity(List<Expression<Func<t_vip_rebate_plan_master, bool>>> lstWhere)
        {
            VipSaleRebatePlanDetailDTO result = base.QueryEntity(lstWhere);

            return result;
        }

        protected override System.Linq.Expressions.Expression<Func<VipSaleRebatePlanDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<VipSaleRebatePlanDTO, object>> defaultOder = e => e.plan_no;
            return defaultOder;
        }

        public override VipSaleRebatePlanDetailDTO Insert(VipSaleRebatePlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // The plan number is generated here from the "SR" prefix and the login branch.
                // Every detail row below is keyed by it, so the master must be built first.
                t_vip_rebate_plan_master master = CreateNewMaster(data, operId,branchNo);
                var buydetailDtos = data.branchdetail;
                var jcdetailDtos = data.rangedetail;
                var extdetilDto = data.extdetail;
                var buyDetails = new List<t_vip_rebate_plan_branch>();
                var jcDetails = new List<t_vip_rebate_plan_range>();
                var extDetails = new List<t_vip_rebate_plan_exclude>();
                if (buydetailDtos != null && buydetailDtos.Count() > 0)
                {
                    buyDetails = buydetailDtos.Select(t => CreateBranchDetails(t, master.plan_no)).ToList();
                }
                if (jcdetailDtos != null && jcdetailDtos.Count() > 0)
                {
                    jcDetails = jcdetailDtos.Select(t => CreateRangeDetails(t, master.plan_no)).ToList();
                }
                if (extdetilDto != null && extdetilDto.Count() > 0)
                {
                    extDetails = extdetilDto.Select(t => CreateExtDetails(t, master.plan_no)).ToList();
                }

                // Leaving the using block without Commit, through the early return or an
                // exception, disposes the transaction and rolls back the work done inside it.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(master, buyDetails, jcDetails, extDetails, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }
                    Repository.Add(master);

                    if (buyDetails != null && buyDetails.Count() > 0)
                    {
                        Repository.Add(buyDetails);
                    }
                    if (jcDetails != null && jcDetails.Count() > 0)
                    {
                        Repository.Add(jcDetails);
                    }
                    if (extDetails != null && extDetails.Count() > 0)
                    {
                        Repository.Add(extDetails);
                    }
                    Repository.Save();

                    AfterInsert(master, operId, operName, branchNo, branchName);
                    trans.Commit();
                }

                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);

                return data;

            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. The message goes to error and the caller gets null.
                error = ex.Message;
                return null;
            }
        }

        public override VipSaleRebatePlanDetailDTO Modify(VipSaleRebatePlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var entity = CreateUpdateMaster(data);
                var buydetailDtos = data.branchdetail;
                List<t_vip_rebate_plan_branch> buyDetails = new List<t_vip_rebate_plan_branch>();
                List<t_vip_rebate_plan_branch> existingBuyDetails = new List<t_vip_rebate_plan_branch>();
                var jcdetailDtos = data.rangedetail;
                List<t_vip_rebate_plan_range> jcDetails = new List<t_vip_rebate_plan_range>();
                List<t_vip_rebate_plan_range> existingJcDetails = new List<t_vip_rebate_plan_range>();
                var extdetailDtos = data.extdetail;
                List<t_vip_rebate_plan_exclude> extDetails = new List<t_vip_rebate_plan_exclude>();
                List<t_vip_rebate_plan_exclude> existingExtDetails = new List<t_vip_rebate_plan_exclude>();

                if (buydetailDtos != null && buydetailDtos.Count() > 0)
                {
                    buyDetails = buydetailDtos.Select(t => CreateBranchDetails(t, entity.plan_no)).ToList();
                }
                if (jcdetailDtos != null && jcdetailDtos.Count() > 0)
                {
                    jcDetails = jcdetailDtos.Select(t => CreateRangeDetails(t, entity.plan_no)).ToList();
                }
                if (extdetailDtos != null && extdetailDtos.Count() > 0)
                {
                    extDetails = extdetailDtos.Select(t => CreateExtDetails(t, entity.plan_no)).ToList();
                }
                // The current detail rows are read before the transaction starts. All of them are
                // then removed and the submitted ones added in the same Save. The plan ends up
                // with exactly the submitted rows, and an empty or missing list clears that kind
                // of detail.
                existingBuyDetails = Repository.t_vip_rebate_plan_branch.Where(t => t.plan_no == entity.plan_no).ToList();
                existingJcDetails = Repository.t_vip_rebate_plan_range.Where(t => t.plan_no == entity.plan_no).ToList();
                existingExtDetails = Repository.t_vip_rebate_plan_exclude.Where(t => t.plan_no == entity.plan_no).ToList();

                using (var trans = Repository.Database.BeginTransaction())
                {
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(entity, buyDetails, jcDetails, extDetails, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }
                    Repository.Update(entity);
                    if (existingBuyDetails != null && existingBuyDetails.Count() > 0)
                    {
                        Repository.Remove(existingBuyDetails);
                    }
                    if (buyDetails != null && buyDetails.Count() > 0)
                    {
                        Repository.Add(buyDetails);
                    }
                    if (existingJcDetails != null && existingJcDetails.Count() > 0)
                    {
                        Repository.Remove(existingJcDetails);
                    }
                    if (jcDetails != null && jcDetails.Count() > 0)
                    {
                        Repository.Add(jcDetails);
                    }
                    if (existingExtDetails != null && existingExtDetails.Count() > 0)
                    {
                        Repository.Remove(existingExtDetails);
                    }
                    if (extDetails != null && extDetails.Count() > 0)
                    {
                        Repository.Add(extDetails);
                    }
                    Repository.Save();

                    AfterModify(entity, operId, operName, branchNo, branchName);
                    trans.Commit();
                }

                DealReturnDTOAfterModify(data, entity, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        public override bool Delete(VipSaleRebatePlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // Only the plan number is set. It identifies the master row, and the plan's detail
                // rows are removed in the same Save.
                var entity = CreateEntityForDelete(data);
                var existingBuyDetails = Repository.t_vip_rebate_plan_branch.Where(t => t.plan_no == data.plan_no).ToList();
                var existingJcDetails = Repository.t_vip_rebate_plan_range.Where(t => t.plan_no == data.plan_no).ToList();
                var existingExtDetails = Repository.t_vip_rebate_plan_exclude.Where(t => t.plan_no == data.plan_no).ToList();

                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    Repository.Remove(entity);
                    Repository.Remove(existingBuyDetails);
                    Repository.Remove(existingJcDetails);
                    Repository.Remove(existingExtDetails);
                    Repository.Save();
                    trans.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        #region 单据审核终止

        public virtual bool ApproveSheet(VipSaleRebatePlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var entity = Repository.t_vip_rebate_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    var entity2 = CreateApproveMaster(entity, operId);
                    Repository.Update(entity2);
                    Repository.Save();
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Only a plan whose approve_flag is empty or "0" can be approved; "1" (approved) and "2"
        /// (stopped) are refused. The end date is compared by date only, so a plan ending today
        /// still passes. A null end date skips that check.
        /// </summary>
        protected virtual bool ValidateBeforeApprove(t_vip_rebate_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!string.IsNullOrEmpty(entity.approve_flag) && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查";
                return false;
            }

            if (entity.end_date != null)
            {
                if (entity.end_date.Value.Date < DateTime.Today)
                {
                    message = "单据有效结束日期不得早于当天";
                    return false;
                }
            }

            return true;
        }

        public virtual bool StopSheet(VipSaleRebatePlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                var entity = Repository.t_vip_rebate_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    var entity2 = CreateStopMaster(entity, operId);
                    Repository.Update(entity2);
                    Repository.Save();
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Stopping is allowed only from approve_flag "1", so the states run "0" to "1" to "2". A
        /// stopped plan can be neither stopped nor approved again.
        /// </summary>
        protected virtual bool ValidateBeforeStop(t_vip_rebate_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }
            return true;
        }

        #endregion

        #region Form2Entity

        public virtual t_vip_rebate_plan_master CreateNewMaster(VipSaleRebatePlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }

            t_vip_rebate_plan_master entity = new t_vip_rebate_plan_master
            {
                plan_no = _sheetNoSrv.GetSheetNo("SR", branchNo),
                plan_name = dto.plan_name,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = !dto.end_date.HasValue ? dto.end_date : DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                plan_limit = dto.plan_limit.ToLower() == "true" ? "1" : "0",
                plan_conditions = dto.plan_conditions,
                vip_group = dto.vip_group,
                reward_ratio = dto.reward_ratio,
                memo = dto.memo,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.vip_type,
                spec_flag = dto.spec_flag,
                check_flag = dto.check_flag,
                check_items = dto.check_items
            };

            return entity;

        }

        protected override void DealReturnDTOAfterInsert(VipSaleRebatePlanDetailDTO dto, t_vip_rebate_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        public virtual t_vip_rebate_plan_master CreateUpdateMaster(VipSaleRebatePlanDetailDTO dto)
        {
            if (dto == null)
            {
                return null;
            }
            return new t_vip_rebate_plan_master
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                begin_date = dto.begin_date,
                end_date = !dto.end_date.HasValue ? dto.end_date : DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man,
                vip_type = dto.vip_type,
                plan_conditions = dto.plan_conditions,
                plan_limit = dto.plan_limit.ToLower() == "true" ? "1" : "0",
                reward_ratio = dto.reward_ratio,
                memo = dto.memo,
                vip_group = dto.vip_group,
                spec_flag = dto.spec_flag,
                check_flag = dto.check_flag,
                check_items = dto.check_items
            };
        }

        public virtual t_vip_rebate_plan_master CreateApproveMaster(t_vip_rebate_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }

            // This changes the loaded entity in place and returns the same instance; the caller
            // saves it.
            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            // A begin date already in the past is moved to today at midnight, so the plan counts
            // from the day it was approved. A begin date of today or later, or a null one, is
            // kept.
            if (master.begin_date < DateTime.Today)
            {
                master.begin_date = DateTime.Today;
            }

            return master;
        }

        public virtual t_vip_rebate_plan_master CreateStopMaster(t_vip_rebate_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }

            // approve_flag also carries the stopped state, as "2".
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;

            return master;
        }

        public virtual t_vip_rebate_plan_branch CreateBranchDetails(VipSaleRebateBranchDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }

            t_vip_rebate_plan_branch entity = new t_vip_rebate_plan_branch
            {
                plan_no = plan_no,
                branch_no = detailDto.branch_no.Trim()
            };

            return entity;

        }

        public virtual t_vip_rebate_plan_range CreateRangeDetails(VipSaleRebateRangeDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }

            t_vip_rebate_plan_range entity = new t_vip_rebate_plan_range
            {
                plan_no = plan_no,
                code_no = detailDto.code_no,
            };

            return entity;

        }

        public virtual t_vip_rebate_plan_exclude CreateExtDetails(VipSaleRebateExcludeDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }

            t_vip_rebate_plan_exclude entity = new t_vip_rebate_plan_exclude
            {
                plan_no = plan_no,
                item_no = detailDto.item_no
            };

            return entity;

        }

        protected override t_vip_rebate_plan_master CreateEntity(VipSaleRebatePlanDetailDTO dto, string operId)
        {
            t_vip_rebate_plan_master entity = new t_vip_rebate_plan_master();

            return entity;

        }

        protected override t_vip_rebate_plan_master CreateEntityForDelete(VipSaleRebatePlanDTO dto)
        {
            t_vip_rebate_plan_master entity = new t_vip_rebate_plan_master
            {
                plan_no = dto.plan_no
            };

            return entity;
        }

        #endregion

        #region 保存校验

        private bool ValidateMaster(t_vip_rebate_plan_master entity, List<t_vip_rebate_plan_range> buydetails, ref string message)
        {
            // A begin date after the end date is refused. Equal dates pass, and because the end is
            // stretched to 23:59:59, a one-day plan passes as well. If either date is null, the
            // check is skipped.
            if (entity.begin_date != null && entity.end_date != null && entity.begin_date.Value > entity.end_date.Value)
            {
                //begin_date不能大于end_date
                message = "方案有效结束日期不得早于开始日期！";
                return false;
            }
            return true;
        }

        private bool ValidateBeforeInsert(t_vip_rebate_plan_master entity, List<t_vip_rebate_plan_branch> details, List<t_vip_rebate_plan_range> jcdetails, List<t_vip_rebate_plan_exclude> buydetails, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!ValidateMaster(entity, jcdetails, ref message))
            {
                return false;
            }

            return true;
        }

        private bool ValidateBeforeModify(t_vip_rebate_plan_master entity, List<t_vip_rebate_plan_branch> details, List<t_vip_rebate_plan_range> jcdetails, List<t_vip_rebate_plan_exclude> buydetails, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!ValidateMaster(entity, jcdetails, ref message))
            {
                return false;
            }
            return true;
        }

        #endregion

        #region 导出

        public virtual bool Export(
            List<Expression<Func<VipSaleRebatePlanDTO, bool>>> exps,
            List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions,
            Expression<Func<VipSaleRebatePlanDTO, object>> orderBy,
            bool? asc,
            ref string filePath,
            ref string error)
        {
            try
            {
                int total;

                List<VipSaleRebatePlanDTO> rows = LoadData(exps, null, null, orderBy, asc, out total);
                // With no rows, no file is created and the caller gets an error message.
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                HandleExportDatas(rows);

                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = CreateExcelColumnStyleDic();
                var columns1 = columns.OrderBy(e => e.orderIndex).ToList();

                filePath = createExcel(rows, columns1, formatters, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The flag codes on the exported rows are replaced with display text, so after this call
        /// these rows no longer hold codes.
        /// </summary>
        protected virtual void HandleExportDatas(List<VipSaleRebatePlanDTO> lst)
        {
            foreach (var m in lst)
            {
                if (m.approve_flag == "1")
                {
                    m.approve_flag = "已审核";
                }
                else
                {
                    m.approve_flag = string.Empty;
                }

                if (m.stop_flag == "1")
                {
                    m.stop_flag = "已终止";
                }
                else
                {
                    m.stop_flag = string.Empty;
                }

                if (m.plan_limit == "1")
                {
                    // A plan with plan_limit "1" shows the unlimited text instead of a date range.
                    m.valid_date = "不限";
                }
                else if (m.begin_date != null && m.end_date != null)
                {
                    // The range is shown as begin~end in yyyy-MM-dd form only when both dates are
                    // set; otherwise valid_date is left as loaded.
                    m.valid_date = m.begin_date.Value.ToString("yyyy-MM-dd") + "~" + m.end_date.Value.ToString("yyyy-MM-dd");
                }
            }
        }

        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // Date, quantity, amount, price and rate formats follow the system settings, while
            // "datetime", "percent" and "dateNotBySetting" are fixed.
            return new Dictionary<string, string>() { 
                { "date", SysSettingSrv.GetDateFormat() }, 
                { "datetime", "yyyy-MM-dd HH:mm:ss" },
                { "outOfDate", SysSettingSrv.GetDateFormat() },
                { "qty", SysSettingSrv.GetQtyFormat() },
                { "amount", SysSettingSrv.GetAmountFormat() },
                { "price", SysSettingSrv.GetPriceFormat() },
                { "rate", SysSettingSrv.GetRateFormat() },
                { "percent", "0.00%"},
                { "dateNotBySetting", "yyyy-MM-dd" }
            };
        }

        protected virtual string createExcel(
            List<VipSaleRebatePlanDTO> rows,
            List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters,
            Dictionary<string, string> styles,
            Dictionary<string, JToken> conditions)
        {
            // A .xls sheet holds at most 65,536 rows, so 65,535 or more data rows switch to .xlsx.
            // For example, 65,534 rows give .xls and 65,535 give .xlsx. The same flag picks both
            // the file extension and the writer below, which keeps the two matched.
            bool is2007 = rows.Count() >= 65535;
            // A missing reportName falls back to "report".
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";

            string fileName = CreateFileName(reportName, is2007);
            string folderPath = GetServerExportPath();
            // The trailing separator on basePath makes the prefix test compare whole folder names,
            // so a path into a sibling folder such as ExportFiles2 fails it. reportName comes from
            // the caller's conditions. GetFullPath resolves any ".." segments in it first, and a
            // name that lands outside the export folder is rejected before any file is written.
            string basePath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string filePath = Path.GetFullPath(Path.Combine(folderPath, fileName));
            if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("报表名称无效", "conditions");
            }
            var columns1 = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX<VipSaleRebatePlanDTO>(rows, columns1, formatters, styles, filePath, false);
            }
            else
            {
                ExcelHelper.GenerateExcel<VipSaleRebatePlanDTO>(rows, columns1, formatters, styles, filePath, false);
            }

            string clientFilePath = GetClientExportFilePath(fileName);

            return clientFilePath;
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string saveType = "xls";//保存类型，excel2003还是2007

            if (is2007)
            {
                saveType = "xlsx";
            }

            // The name is reportName, an underscore, the time to the second and the extension, for
            // example report_yyyy-MM-dd_HHmmss.xls.
            fileName += string.Format("{0}_{1}." + saveType, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));

            return fileName;
        }

        private string GetClientExportFilePath(string fileName)
        {
            // This path is relative to the site root and matches the ~/ExportFiles folder that
            // GetServerExportPath maps.
            string folderPathClient = "ExportFiles/" + fileName;
            return folderPathClient;
        }

        private string GetServerExportPath()
        {
            // This needs HttpContext.Current, so it can only run inside a web request.
            string folderPathSer = HttpContext.Current.Server.MapPath("~/ExportFiles");
            // The folder and its access rule are set up only on first use; an existing folder is
            // left as it is.
            if (!Directory.Exists(folderPathSer))
            {
                DirectoryInfo dir = Directory.CreateDirectory(folderPathSer);
                {
                    DirectorySecurity ds = new DirectorySecurity();
                    ds.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                    dir.SetAccessControl(ds);
                }
            }

            return folderPathSer;

        }


        #endregion
    }
}
