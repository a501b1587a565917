/*
 * Manages rebate plans on top of BaseInfoAppService. Insert first builds a master entity with a
 * fresh plan number. It then maps the three child DTO lists into branch, range and exclude rows
 * keyed by that number, checks the date order, and writes everything in one transaction. The plan
 * state lives in approve_flag: "0" on create or update, "1" once approved, "2" once stopped, and
 * the approve and stop checks test for these values. Export loads the matching rows and rewrites
 * their flags as display text. It then writes an xls or xlsx file under ~/ExportFiles and hands
 * back a relative path. Insert and Export report failures through a ref error string instead of
 * throwing.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Implement;
    using EVMETOR.ESHOP5.Entity;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.AccessControl;
    using System.Web;

    public partial class VipSaleRebatePlanAppService : BaseInfoAppService<VipSaleRebatePlanDTO, VipSaleRebatePlanDetailDTO, t_vip_rebate_plan_master>
    {
        /// <summary>
        /// Hands out plan numbers: CreateNewMaster asks it for one with prefix "SR" for the
        /// caller's branch.
        /// </summary>
        protected ISheetNoService _sheetNoSrv;

        protected ISysSettingService _sysSet;

        public VipSaleRebatePlanAppService()
        {
            _sheetNoSrv = new SheetNoService();
            _sysSet = new SysSettingService();
        }

        /// <summary>
        /// Runs the base hook, then stamps the operator id and the current time on the entity,
        /// replacing what CreateNewMaster set. Insert calls it inside the transaction, just before
        /// validation.
        /// </summary>
        protected override void BeforeInsert(t_vip_rebate_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        public override VipSaleRebatePlanDetailDTO QueryEntity(List<System.Linq.Expressions.Expression<Func<t_vip_rebate_plan_master, bool>>> lstWhere)
        {
            return base.QueryEntity(lstWhere);
        }

        /// <summary>
        /// Makes plan_no the default sort key that the base class receives.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<VipSaleRebatePlanDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => t.plan_no;
        }

        /// <summary>
        /// Returns the same data object, filled in, on success. Returns null with error set when
        /// validation fails or anything throws. Only a null data argument escapes as an
        /// ArgumentNullException, because that check sits before the try.
        /// </summary>
        public override VipSaleRebatePlanDetailDTO Insert(VipSaleRebatePlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // The master is built first because its newly issued plan_no keys every child row
                // created below.
                t_vip_rebate_plan_master master = this.CreateNewMaster(data, operId, branchNo);
                List<VipSaleRebateBranchDTO> branchDtos = data.branchdetail;
                List<VipSaleRebateRangeDTO> rangeDtos = data.rangedetail;
                List<VipSaleRebateExcludeDTO> excludeDtos = data.extdetail;
                List<t_vip_rebate_plan_branch> branchDetails = new List<t_vip_rebate_plan_branch>();
                List<t_vip_rebate_plan_range> rangeDetails = new List<t_vip_rebate_plan_range>();
                List<t_vip_rebate_plan_exclude> excludeDetails = new List<t_vip_rebate_plan_exclude>();
                // A null or empty list keeps the empty list created above, so no rows of that kind
                // are added later.
                if ((branchDtos != null) && (branchDtos.Count() > 0))
                {
                    branchDetails = branchDtos.Select(t => this.CreateBranchDetails(t, master.plan_no)).ToList();
                }
                if ((rangeDtos != null) && (rangeDtos.Count() > 0))
                {
                    rangeDetails = rangeDtos.Select(t => this.CreateRangeDetails(t, master.plan_no)).ToList();
                }
                if ((excludeDtos != null) && (excludeDtos.Count() > 0))
                {
                    excludeDetails = excludeDtos.Select(t => this.CreateExtDetails(t, master.plan_no)).ToList();
                }
                // The master, the child rows and the AfterInsert hook share one transaction. An
                // exception before Commit leaves the using block with the transaction never
                // committed.
                using (var dbContextTransaction = base.Repository.Database.BeginTransaction())
                {
                    this.BeforeInsert(master, operId, operName, branchNo, branchName);
                    // ValidateBeforeInsert currently checks only the date order of the master. On
                    // failure, error holds its message and nothing has been added yet.
                    if (!this.ValidateBeforeInsert(master, branchDetails, rangeDetails, excludeDetails, operId, operName, branchNo, branchName, ref error))
                    {
                        dbContextTransaction.Rollback();
                        return null;
                    }
                    base.Repository.Add(master);
                    if ((branchDetails != null) && (branchDetails.Count() > 0))
                    {
                        base.Repository.Add(branchDetails);
                    }
                    if ((rangeDetails != null) && (rangeDetails.Count() > 0))
                    {
                        base.Repository.Add(rangeDetails);
                    }
                    if ((excludeDetails != null) && (excludeDetails.Count() > 0))
                    {
                        base.Repository.Add(excludeDetails);
                    }
                    // A single Save writes the master and all child rows together.
                    base.Repository.Save();
                    this.AfterInsert(master, operId, operName, branchNo, branchName);
                    dbContextTransaction.Commit();
                }
                // Runs only after Commit and copies the issued plan_no and the operator stamps
                // back into the caller's DTO.
                this.DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception exception)
            {
                error = exception.Message;
                return null;
            }
        }

        /// <summary>
        /// Approval is allowed only when approve_flag is empty or "0", and only while end_date is
        /// unset or falls on today or later. Example: an end_date of yesterday at 23:59:59 has
        /// yesterday as its Date, which is before Today, so approval fails.
        /// </summary>
        protected virtual bool ValidateBeforeApprove(t_vip_rebate_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!(string.IsNullOrEmpty(entity.approve_flag) || (entity.approve_flag == "0")))
            {
                message = "单据状态不符合审核条件，请检查";
                return false;
            }
            if (entity.end_date.HasValue && (entity.end_date.Value.Date < DateTime.Today))
            {
                message = "单据有效结束日期不得早于当天";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only an approved plan (flag "1") may be stopped. Empty, "0" or "2" all fail with a
        /// message.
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

        /// <summary>
        /// Builds the entity to insert and returns null for a null DTO. A given end date is moved
        /// to 23:59:59 of its own day, so the plan covers the whole last day; for example, a 10:30
        /// end time becomes 23:59:59 on that date. This goes through the current culture's short
        /// date text and back. plan_limit "true" in any letter case is stored as "1", anything else
        /// as "0". A null plan_limit throws here, which Insert turns into an error.
        /// </summary>
        public virtual t_vip_rebate_plan_master CreateNewMaster(VipSaleRebatePlanDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_vip_rebate_plan_master master = new t_vip_rebate_plan_master
            {
                plan_no = _sheetNoSrv.GetSheetNo("SR", branchNo),
                plan_name = dto.plan_name,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = dto.end_date.HasValue ? DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59") : dto.end_date,
                plan_limit = (dto.plan_limit.ToLower() == "true") ? "1" : "0",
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
            return master;
        }

        /// <summary>
        /// Copies the issued plan number and the operator id, name and time into the DTO that
        /// Insert returns.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(VipSaleRebatePlanDetailDTO dto, t_vip_rebate_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// Builds a new detached entity from the DTO and returns null for a null DTO. approve_flag
        /// is reset to "0" and the operator fields are taken from the DTO. The end-date and
        /// plan_limit rules are the same as in CreateNewMaster. Confirm and stop fields are not set
        /// here.
        /// </summary>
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
                end_date = dto.end_date.HasValue ? DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59") : dto.end_date,
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man,
                vip_type = dto.vip_type,
                plan_conditions = dto.plan_conditions,
                plan_limit = (dto.plan_limit.ToLower() == "true") ? "1" : "0",
                reward_ratio = dto.reward_ratio,
                memo = dto.memo,
                vip_group = dto.vip_group,
                spec_flag = dto.spec_flag,
                check_flag = dto.check_flag,
                check_items = dto.check_items
            };
        }

        /// <summary>
        /// Changes the given entity in place and returns it: flag "1", the confirming operator and
        /// the current time. A begin_date earlier than today is raised to today at midnight, so a
        /// plan that started in the past counts from its approval day.
        /// </summary>
        public virtual t_vip_rebate_plan_master CreateApproveMaster(t_vip_rebate_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;
            if (master.begin_date < DateTime.Today)
            {
                master.begin_date = DateTime.Today;
            }
            return master;
        }

        /// <summary>
        /// Changes the given entity in place: flag "2", the stopping operator and the current time.
        /// </summary>
        public virtual t_vip_rebate_plan_master CreateStopMaster(t_vip_rebate_plan_master master, string operId)
        {
            if (master == null)
            {
                return null;
            }
            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;
            return master;
        }

        /// <summary>
        /// Only the trimmed branch_no and the plan number are stored. A null branch_no throws from
        /// Trim.
        /// </summary>
        public virtual t_vip_rebate_plan_branch CreateBranchDetails(VipSaleRebateBranchDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }
            t_vip_rebate_plan_branch branch = new t_vip_rebate_plan_branch
            {
                plan_no = plan_no,
                branch_no = detailDto.branch_no.Trim(),
            };
            return branch;
        }

        /// <summary>
        /// Stores the plan number and code_no only.
        /// </summary>
        public virtual t_vip_rebate_plan_range CreateRangeDetails(VipSaleRebateRangeDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }
            t_vip_rebate_plan_range item = new t_vip_rebate_plan_range
            {
                plan_no = plan_no,
                code_no = detailDto.code_no,
            };
            return item;
        }

        /// <summary>
        /// Stores the plan number and item_no only.
        /// </summary>
        public virtual t_vip_rebate_plan_exclude CreateExtDetails(VipSaleRebateExcludeDTO detailDto, string plan_no)
        {
            if (detailDto == null)
            {
                return null;
            }
            t_vip_rebate_plan_exclude item = new t_vip_rebate_plan_exclude
            {
                plan_no = plan_no,
                item_no = detailDto.item_no,
            };
            return item;
        }

        /// <summary>
        /// Returns an empty entity; neither the DTO nor operId is read.
        /// </summary>
        protected override t_vip_rebate_plan_master CreateEntity(VipSaleRebatePlanDetailDTO dto, string operId)
        {
            t_vip_rebate_plan_master item = new t_vip_rebate_plan_master();
            return item;
        }

        /// <summary>
        /// Only the key plan_no is filled, which is all the entity needs to identify the row for
        /// deletion.
        /// </summary>
        protected override t_vip_rebate_plan_master CreateEntityForDelete(VipSaleRebatePlanDTO dto)
        {
            t_vip_rebate_plan_master item = new t_vip_rebate_plan_master
            {
                plan_no = dto.plan_no
            };
            return item;
        }

        /// <summary>
        /// Fails only when begin_date is later than end_date. Because end_date has already been
        /// moved to 23:59:59, a plan that begins and ends on the same day passes. Example: begin
        /// 09:00 and end 10:00 on one date become begin 09:00 and end 23:59:59, so it is valid.
        /// </summary>
        private bool ValidateMaster(t_vip_rebate_plan_master entity, List<t_vip_rebate_plan_range> rangeDetails, ref string message)
        {
            // If either date is missing, the order check is skipped and the plan passes.
            if ((entity.begin_date != null) && (entity.end_date != null))
            {
                if (entity.begin_date > entity.end_date)
                {
                    message = "方案有效结束日期不得早于开始日期！";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// All the insert checks come down to ValidateMaster. Any message it sets is left in
        /// message for Insert to return.
        /// </summary>
        private bool ValidateBeforeInsert(t_vip_rebate_plan_master entity, List<t_vip_rebate_plan_branch> branchDetails, List<t_vip_rebate_plan_range> rangeDetails, List<t_vip_rebate_plan_exclude> excludeDetails, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!this.ValidateMaster(entity, rangeDetails, ref message))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies the same master date check as insertion.
        /// </summary>
        private bool ValidateBeforeModify(t_vip_rebate_plan_master entity, List<t_vip_rebate_plan_branch> branchDetails, List<t_vip_rebate_plan_range> rangeDetails, List<t_vip_rebate_plan_exclude> excludeDetails, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            if (!this.ValidateMaster(entity, rangeDetails, ref message))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the rows through LoadData using the given filters and order. It rewrites them for
        /// display, sorts the columns by orderIndex and writes the file. filePath then receives the
        /// client-relative path. Any exception becomes error, and the method returns false.
        /// </summary>
        public virtual bool Export(List<System.Linq.Expressions.Expression<Func<VipSaleRebatePlanDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, System.Linq.Expressions.Expression<Func<VipSaleRebatePlanDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int total;
                // total is the match count from LoadData, and a count of zero stops the export
                // with an error before any file is made.
                List<VipSaleRebatePlanDTO> lst = base.LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                this.HandleExportDatas(lst);
                // An empty formatter map means no column gets a custom formatter; only the named
                // styles below apply.
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = this.CreateExcelColumnStyleDic();
                List<ExcelColumn> orderedColumns = (from e in columns
                    orderby e.orderIndex
                    select e).ToList();
                filePath = this.createExcel(lst, orderedColumns, formatters, styles, conditions);
                return true;
            }
            catch (Exception exception)
            {
                error = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Overwrites the loaded rows in place, so they are only fit for output afterwards. Only
        /// "1" in approve_flag or stop_flag becomes a label, and any other value becomes empty.
        /// valid_date gets a fixed label when plan_limit is "1". Otherwise, with both dates
        /// present, it gets "yyyy-MM-dd~yyyy-MM-dd", so a 23:59:59 end time prints as just its
        /// date. With a date missing, valid_date keeps whatever was loaded.
        /// </summary>
        protected virtual void HandleExportDatas(List<VipSaleRebatePlanDTO> lst)
        {
            foreach (VipSaleRebatePlanDTO dto in lst)
            {
                if (dto.approve_flag == "1")
                {
                    dto.approve_flag = "已审核";
                }
                else
                {
                    dto.approve_flag = string.Empty;
                }
                if (dto.stop_flag == "1")
                {
                    dto.stop_flag = "已终止";
                }
                else
                {
                    dto.stop_flag = string.Empty;
                }
                if (dto.plan_limit == "1")
                {
                    dto.valid_date = "不限";
                }
                else if (dto.begin_date.HasValue && dto.end_date.HasValue)
                {
                    dto.valid_date = dto.begin_date.Value.ToString("yyyy-MM-dd") + "~" + dto.end_date.Value.ToString("yyyy-MM-dd");
                }
            }
        }

        /// <summary>
        /// Maps style keys to format strings. Most come from the system settings, and outOfDate
        /// uses the date format too. datetime, percent and dateNotBySetting are fixed.
        /// </summary>
        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            return new Dictionary<string, string>
            {
                { "date", base.SysSettingSrv.GetDateFormat() },
                { "datetime", "yyyy-MM-dd HH:mm:ss" },
                { "outOfDate", base.SysSettingSrv.GetDateFormat() },
                { "qty", base.SysSettingSrv.GetQtyFormat() },
                { "amount", base.SysSettingSrv.GetAmountFormat() },
                { "price", base.SysSettingSrv.GetPriceFormat() },
                { "rate", base.SysSettingSrv.GetRateFormat() },
                { "percent", "0.00%" },
                { "dateNotBySetting", "yyyy-MM-dd" }
            };
        }

        /// <summary>
        /// The row count picks the format: 65535 or more rows produce .xlsx through
        /// GenerateExcelXLSX, fewer produce .xls. For example, 65534 rows give an .xls file and
        /// 65535 an .xlsx. The name comes from conditions["reportName"], falling back to "report".
        /// </summary>
        protected virtual string createExcel(List<VipSaleRebatePlanDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            bool is2007 = rows.Count >= 65535;
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string fileName = this.CreateFileName(reportName, is2007);
            string serverExportPath = this.GetServerExportPath();
            string path = Path.GetFullPath(Path.Combine(serverExportPath, fileName));
            // The base path ends in exactly one separator. Without it, a sibling folder such as
            // ExportFiles2 would pass the prefix test.
            string basePath = Path.GetFullPath(serverExportPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A reportName whose ".." segments or rooted path resolve outside the export folder is
            // rejected with an exception, which Export reports as an error.
            if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("导出文件名无效！");
            }
            List<ExcelColumn> orderedColumns = (from e in columns
                orderby e.orderIndex
                select e).ToList();
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX(rows, orderedColumns, formatters, styles, path, false);
            }
            else
            {
                ExcelHelper.GenerateExcel(rows, orderedColumns, formatters, styles, path, false);
            }
            // The caller gets "ExportFiles/<name>", matching the ~/ExportFiles folder that the
            // file was written into.
            string clientExportFilePath = this.GetClientExportFilePath(fileName);
            return clientExportFilePath;
        }

        /// <summary>
        /// The extension follows is2007: xlsx when it is true, xls otherwise.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string extension = "xls";
            if (is2007)
            {
                extension = "xlsx";
            }
            // Timestamp to the second and a unique id, e.g. "report_2024-03-31_142501_<id>.xls", so
            // two exports of the same report in one second get names of their own.
            fileName = fileName + string.Format("{0}_{1}_{2}.{3}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), Guid.NewGuid().ToString("N"), extension);
            return fileName;
        }

        private string GetClientExportFilePath(string fileName)
        {
            return ("ExportFiles/" + fileName);
        }

        /// <summary>
        /// Relies on HttpContext.Current, so it can only run during a web request. The folder is
        /// created on first use, along with an access rule giving IIS_IUSRS Modify rights using the
        /// listed inheritance and propagation flags. An existing folder is returned untouched.
        /// </summary>
        private string GetServerExportPath()
        {
            string realPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(realPath))
            {
                DirectoryInfo dirInfo = Directory.CreateDirectory(realPath);
                DirectorySecurity dirSec = new DirectorySecurity();
                dirSec.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                dirInfo.SetAccessControl(dirSec);
            }
            return realPath;
        }
    }
}
