/*
 * Application service for repurchase marketing plans. It builds t_vip_repurchase_plan_master rows
 * from detail DTOs for insert and update, and moves plans from approve_flag "0" to "1" (approved)
 * and then "2" (stopped). It also exports list rows to an Excel file on the web server. The
 * overridden members plug into BaseInfoAppService's insert, modify, query and delete handling.
 * Export loads the rows and replaces flag codes with display text, then createExcel writes the
 * file under the ExportFiles folder and returns a path relative to the site.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Web;
using System.Security.AccessControl;
using System.Security.Principal;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipRepurchaseMarketingAppService : BaseInfoAppService<VipRepurchaseMarketingDTO, VipRepurchaseMarketingDetailDTO, t_vip_repurchase_plan_master>
    {
        protected ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        protected ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Each instance creates its own concrete setting, grant and sheet-number services instead
        /// of receiving them, so the three fields are set before any other member runs.
        /// </summary>
        public VipRepurchaseMarketingAppService() : base()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Runs the base insert preparation first and then stamps the operator id and the current
        /// time, so these two values replace whatever the base call or the caller put there.
        /// </summary>
        protected override void BeforeInsert(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;
        }

        protected override void BeforeModify(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        public override VipRepurchaseMarketingDetailDTO QueryEntity(List<Expression<Func<t_vip_repurchase_plan_master, bool>>> lstWhere)
        {
            VipRepurchaseMarketingDetailDTO dto = base.QueryEntity(lstWhere);
            if (!String.IsNullOrEmpty(dto.branch_list)) {
                // Stored branches are separated by "|" and shown with ";", with empty entries
                // dropped; "|A01||A02|" becomes "A01;A02", and "||" an empty list.
                var branches = dto.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).DefaultIfEmpty(string.Empty).Aggregate((x, y) => x + ";" + y);
                dto.branch_list = branches;
            }
            return dto;
        }

        protected override Expression<Func<VipRepurchaseMarketingDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists are ordered by plan number by default.
            Expression<Func<VipRepurchaseMarketingDTO, object>> orderBy = t => t.plan_no;
            return orderBy;
        }

        /// <summary>
        /// 重复购买单据审核
        /// </summary>
        protected virtual bool ValidateBeforeApprove(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Only a plan whose flag is null, empty or "0" can be approved. An approved ("1") or
            // stopped ("2") plan is refused with a message and false.
            if (!string.IsNullOrEmpty(entity.approve_flag) && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// 重复购买单据终止
        /// </summary>
        protected virtual bool ValidateBeforeStop(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Stopping requires an approved plan, so "0", "2", null and empty all fail here.
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a new master for insert and returns null for a null dto. dto.end_date must hold a
        /// value, or .Value throws.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateNewMaster(VipRepurchaseMarketingDetailDTO dto, string operId, string branchNo)
        {
            if (null == dto)
            {
                return null;
            }
            // The new plan starts unapproved with approve_flag "0", and plan_no comes from
            // _sheetNoSrv.GetSheetNo for the given branch. end_date keeps its date but its time
            // becomes 23:59:59, so an end of 10:00 on some day is stored as 23:59:59 of that same
            // day and the whole last day counts.
            t_vip_repurchase_plan_master master = new t_vip_repurchase_plan_master()
            {
                plan_no = this._sheetNoSrv.GetSheetNo("RP", branchNo),
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                branch_list = dto.branch_list,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.vip_type,
                chk_amt = dto.chk_amt,
                chk_acc = dto.chk_acc,
                chk_cert = dto.chk_cert,
                chk_jc = dto.chk_jc,
                purchase_num = dto.purchase_num,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt
            };
            return master;
        }

        /// <summary>
        /// Copies the values fixed at insert time back onto the returned dto, so the caller sees
        /// the generated plan_no, the operator's id and name, and the stored oper_date.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(VipRepurchaseMarketingDetailDTO dto, t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);
            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// Builds the master for an update from the dto alone. approve_flag goes back to "0",
        /// oper_man and oper_date come from the dto, and confirm and stop fields stay unset.
        /// end_date is moved to 23:59:59 as in CreateNewMaster and must not be null.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateUpdateMaster(VipRepurchaseMarketingDetailDTO dto)
        {
            if (null == dto)
            {
                return null;
            }
            t_vip_repurchase_plan_master master = new t_vip_repurchase_plan_master()
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                branch_list = dto.branch_list,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                vip_type = dto.vip_type,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                chk_jc = dto.chk_jc,
                purchase_num = dto.purchase_num,
                send_amt = dto.send_amt,
                send_acc = dto.send_acc,
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man
            };
            return master;
        }

        /// <summary>
        /// Marks the given master approved in place with flag "1" and the confirm operator and
        /// time, then returns the same object; null gives null. It does not look at the current
        /// flag, which ValidateBeforeApprove checks.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateApproveMaster(t_vip_repurchase_plan_master master, string operId)
        {
            if (null == master)
            {
                return null;
            }

            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;

            return master;
        }

        /// <summary>
        /// Marks the given master stopped in place with flag "2" and the stop operator and time. It
        /// pairs with ValidateBeforeStop, which only lets flag "1" through.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateStopMaster(t_vip_repurchase_plan_master master, string operId)
        {
            if (null == master)
            {
                return null;
            }

            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;

            return master;
        }

        /// <summary>
        /// Maps one certificate line to a t_vip_repurchase_plan_cert under the given plan_no. Only
        /// cert_code and send_num are carried over; cert_type and cert_amt are not.
        /// </summary>
        public virtual t_vip_repurchase_plan_cert CreateDetails(VipRepurchaseMarketingCertDTO detailDto, string plan_no)
        {
            if (null == detailDto)
            {
                return null;
            }

            t_vip_repurchase_plan_cert d = new t_vip_repurchase_plan_cert()
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num
            };

            return d;
        }

        protected override t_vip_repurchase_plan_master CreateEntity(VipRepurchaseMarketingDetailDTO dto, string operId)
        {
            t_vip_repurchase_plan_master entity = new t_vip_repurchase_plan_master();
            return entity;
        }

        /// <summary>
        /// Deletion works by key, so only plan_no is copied from the dto.
        /// </summary>
        protected override t_vip_repurchase_plan_master CreateEntityForDelete(VipRepurchaseMarketingDTO dto)
        {
            t_vip_repurchase_plan_master entity = new t_vip_repurchase_plan_master() {
                plan_no = dto.plan_no
            };
            return entity;
        }

        /// <summary>
        /// Returns false with error set when nothing matches or when any step throws. On success
        /// filePath holds the client-relative path of the written file.
        /// </summary>
        public virtual bool Export(List<Expression<Func<VipRepurchaseMarketingDTO, bool>>> exps,
                                  List<ExcelColumn> columns,
                                  Dictionary<string, JToken> conditions,
                                  Expression<Func<VipRepurchaseMarketingDTO, object>> orderBy,
                                  bool? asc, ref string filePath, ref string error)
        {
            try
            {

                int totalCount;
                List<VipRepurchaseMarketingDTO> lst = LoadData(exps,
                                                      null, null,
                                                      orderBy,
                                                      asc,
                                                      out totalCount);


                // An empty result is reported as an error rather than written as an empty file.
                if (totalCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // This rewrites the flag fields of the DTOs in lst itself before they are written.
                HandleExportDatas(lst);

                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = CreateExcelColumnStyleDic();
                var sortedColumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(lst, sortedColumns, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Rewrites flags in place for display. approve_flag "1" and stop_flag "1" get their text,
        /// and every other value, including "0" and "2", becomes an empty string.
        /// </summary>
        protected virtual void HandleExportDatas(List<VipRepurchaseMarketingDTO> lst)
        {
            foreach (var dto in lst)
            {
                if (dto.approve_flag == "1")
                {
                    dto.approve_flag = "已审核";
                }
                else
                {
                    dto.approve_flag = String.Empty;
                }

                if (dto.stop_flag == "1")
                {
                    dto.stop_flag = "已终止";
                }
                else
                {
                    dto.stop_flag = String.Empty;
                }
            }
        }

        /// <summary>
        /// Maps column style keys to format strings. The date, quantity, amount, price and rate
        /// formats come from system settings, while datetime, percent and dateNotBySetting use
        /// fixed patterns.
        /// </summary>
        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            return new Dictionary<string, string> {
              {"date", SysSettingSrv.GetDateFormat()},
              {"datetime","yyyy-MM-dd HH:mm:ss"},
              {"outOfDate",SysSettingSrv.GetDateFormat()},
              {"qty",SysSettingSrv.GetQtyFormat()},
              {"amount",SysSettingSrv.GetAmountFormat()},
              {"price",SysSettingSrv.GetPriceFormat()},
              {"rate",SysSettingSrv.GetRateFormat()},
              {"percent","0.00%"},
              {"dateNotBySetting","yyyy-MM-dd"}//日期格式不随系统参数
            };
        }

        //导出，生成excel
        protected virtual string createExcel(List<VipRepurchaseMarketingDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // With 65535 rows or more the file is written as .xlsx; with 65534 rows or fewer it is
            // written as .xls.
            var is2007 = rows.Count() >= 65535;
            // The report name is read from conditions["reportName"] and defaults to report.
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);
            var filePath = GetServerExportPath();
            // The export folder is made absolute and given a trailing separator so the prefix test
            // below cannot match a sibling folder whose name only starts the same way.
            var basePath = Path.GetFullPath(filePath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // If the report name contains path parts such as .. that lead out of the export
            // folder, the resolved path no longer starts with the base and the export is refused.
            // Export turns that exception into its error text.
            var serverPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!serverPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("导出文件名无效！");
            }

            var sortedColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX(rows, sortedColumns, formatters, styles, serverPath, false);
            }
            else
            {
                ExcelHelper.GenerateExcel(rows, sortedColumns, formatters, styles, serverPath, false);
            }

            var clientFilePath = GetClientExportFilePath(fileName);//返给前端是用的相对路径并非系统实际路径
            return clientFilePath;
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            var fileName = String.Empty;
            var fileType = "xls";
            if (is2007)
            {
                fileType = "xlsx";
            }
            // Names carry a timestamp down to the second and a unique id, for example
            // report_2024-01-31_235959_<id>.xls, so two exports of the same report within one
            // second get names of their own.
            fileName += String.Format("{0}_{1}_{2}." + fileType, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), Guid.NewGuid().ToString("N"));
            return fileName;
        }

        /// <summary>
        /// This prefix matches the ~/ExportFiles folder used by GetServerExportPath, so the client
        /// can fetch the file by its name.
        /// </summary>
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        //获取web服务器上导出文件的保存路径(文件夹不存时会自动创建)
        private string GetServerExportPath()
        {
            // Resolving the folder through HttpContext.Current requires a live HTTP request.
            var exportPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(exportPath))
            {
                DirectoryInfo di = System.IO.Directory.CreateDirectory(exportPath);//创建Web服务器上的文件夹                 
                //创建用户权限
                DirectorySecurity securityRules = new DirectorySecurity();
                // The new folder gets a rule that lets IIS_IUSRS modify. With ContainerInherit and
                // InheritOnly, the rule applies to subfolders and not to the folder itself.
                securityRules.AddAccessRule(
                  new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify,
                                   InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow)
                );

                // Access rules are set only when the folder is first created; a folder that
                // already exists is left as it is.
                di.SetAccessControl(securityRules);
            }
            return exportPath;
        }
    }
}
