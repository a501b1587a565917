/*
 * Exposes purchase-order sheet operations as HTTP POST endpoints by specializing a generic
 * purchase business controller. It limits list queries to master rows whose trans_no is "PO", and
 * it adds sort, export and system-setting details. Approvals and stock-limit checks go to the
 * POAppService held by the base. Each request arrives as a JObject body, is checked for required
 * keys, and is turned into where and order expressions or DTO lists before going to the service.
 * Validation failures and caught exceptions both come back through the response's success and
 * message fields. The list and export endpoints share CreateWhereExpression and
 * CreateOrderByExpression, so a filter or sort key added there applies to both.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Application.Sys;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.WebApi.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Web.Http;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.WebApi.Pur
{
    public class POController : PurchaseBusinessController<POMasterDTO, PODetailDTO,POOrderDTO, POItemDTO,BaseBarcodeQtyDTO,t_pm_sheet_master,t_pm_sheet_detail>
    {
        /// <summary>
        /// Setting source used only when building the sub-order system settings, to supply the
        /// purchase tax input flag.
        /// </summary>
        private IPOSetting _poSet;
        /// <summary>
        /// Reads system variables by id, with a fallback default. Both stock-limit endpoints read
        /// their enable and prompt-only switches through it on every call, so a changed variable
        /// takes effect on the next request.
        /// </summary>
        private SysSettingService sysSet;

        /// <summary>
        /// The parameterless constructor builds its own POAppService for the base, and the other
        /// accepts one. Both create fresh setting objects, so neither field is ever left null.
        /// </summary>
        public POController()
            : base(new POAppService())
        {
            _poSet = new POSetting();
            sysSet = new SysSettingService();
        }

        public POController(POAppService appSrv)
            : base(appSrv)
        {
            _poSet = new POSetting();
            sysSet = new SysSettingService();
        }

        /// <summary>
        /// 采购单服务
        /// </summary>
        protected POAppService POAS
        {
            get
            {
                // Casts the base service with "as", so this yields null rather than throwing if
                // BaseAS is not a POAppService. Both constructors hand the base a POAppService.
                return BaseAS as POAppService;
            }
        }


        public override List<PODetailDTO> GetDetailDtoForApprove(string sheetNo)
        {
            // The approval detail lookup goes straight to the service by sheet number, with no
            // filtering or re-summing here.
            return POAS.GetDetailDTOBySheetNo(sheetNo);
        }

        protected override List<PODetailDTO> CompleteItemsValidPriceInfo(string branchNo, string curOperId, string curBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Builds one bare detail per item number, in the order given, and lets
            // POAS.CompletePriceInfo fill in the price fields for the branch and query parameters.
            // A repeated item number yields a repeated row, and an empty list yields an empty
            // result.
            List<PODetailDTO> retDTO = new List<PODetailDTO>();
            itemNos.ForEach(p => retDTO.Add(new PODetailDTO() { item_no =  p}));
            POAS.CompletePriceInfo(retDTO, branchNo, queryParams, curOperId, curBranchNo);
            return retDTO;
        }

        /// <summary>
        /// 导出单据
        /// </summary>
        /// <param name="data">
        ///     data:{
        ///         sheetNo:string 单据号
        ///         gridFlag:string 网格预留标志
        ///     }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public override ExportResponseDTO ExportDetail([FromBody]JObject data)
        {
            // The default grid flag is added only when the key is absent, because JObject.Add
            // throws if the property already exists. A flag supplied by the caller passes through
            // unchanged.
            if(data["gridFlag"] == null)
            {
                data.Add("gridFlag", "POGrid");
            }
            return base.ExportDetail(data);
        }

        /// <summary>
        /// 创建查询条件表达式
        /// </summary>
        /// <param name="data">
        ///     data:{
        ///         sheetNos:string[] 可选 单据编号列表
        ///         fromDate:string 可选 起始日期
        ///         toDate:string 可选 结束日期
        ///         hasAction:bool 是否查询已执行的单据
        ///     }
        /// </param>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_master, bool>>> CreateWhereExpression(JObject data)
        {
            // Base conditions come first, and every clause below is appended after them in the
            // same list.
            List<Expression<Func<t_pm_sheet_master, bool>>> whereExps = base.CreateWhereExpression(data);
            // Always restricts to sheets whose trans_no is "PO", whatever the request holds.
            whereExps.Add(m => m.trans_no == "PO");
            //订单状态
            if (data["orderStatus"] != null)
            {
                // orderStatus is a comma-separated list. For example, "0,2" becomes {"0","2"} and
                // matches sheets whose order_status equals either value exactly. There is no
                // trimming, so "0, 2" would look for " 2".
                string orderStatus = data["orderStatus"].ToObject<string>();
                if (!string.IsNullOrEmpty(orderStatus))
                {
                    string[] lstOS = orderStatus.Split(',');
                    whereExps.Add(e => lstOS.Contains(e.order_status));
                }
                else
                {
                    // A present but empty orderStatus adds an always-false clause, so the query
                    // returns no sheets instead of ignoring the filter. Only an absent key leaves
                    // status unfiltered.
                    whereExps.Add(e => false);
                }
            }
            if (data["supplyNo"] != null)
            { //分店(供应商)编码
                // Unlike orderStatus, an empty supplyNo adds no clause, so it behaves like an
                // absent key. branchNo below follows the same rule.
                string supplyNo = data["supplyNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(supplyNo))
                {
                    whereExps.Add(m => m.supcust_no == supplyNo);
                }
            }
            if (data["branchNo"] != null)
            {  //营业部编码
                string branchNo = data["branchNo"].ToObject<string>();
                if (!string.IsNullOrEmpty(branchNo))
                {
                    whereExps.Add(m => m.branch_no == branchNo);
                }
            }

            //增加加盟店查询限制
            whereExps.Add(JiaMengWhereExpression());

            //超市只能查看自己的采购入库单
            IList<string> supplierNos = SupermarketWhereExpression();
            // A null or empty supplier list adds no restriction. Otherwise only sheets whose
            // supcust_no is in the list are kept.
            if (supplierNos != null && supplierNos.Count > 0)
            {
                whereExps.Add(p => supplierNos.Contains(p.supcust_no));
            }

            return whereExps;
        }

        public override DataTable RebuildTable(DataTable table)
        {
            // Renames valid_price to price before the service rebuild, so the service sees that
            // column as price. A table without valid_price passes through without renaming.
            if (table.Columns.Contains("valid_price"))
            {
                table.Columns["valid_price"].ColumnName = "price";
            }
            return POAS.RebuildTable(table);
        }

        #region 列表查询

        /// <summary>
        /// 列表查询排序表达式
        /// </summary>
        /// <param name="data">前台查询传递的参数，用于计算排序表达式</param>
        /// <param name="asc">指示是否按升序排序</param>
        /// <returns>生成的排序表达式</returns>
        protected override Expression<Func<POOrderDTO,object>> CreateOrderByExpression(JObject data, out bool asc)
        {
            // Stays null when sort is missing, empty or not one of the six handled names, so the
            // caller receives no ordering expression in that case.
            Expression<Func<POOrderDTO, object>> orderByExp = null;

            string sort = data["sort"] != null ? data["sort"].ToObject<string>() : "";
            string order = data["order"] != null ? data["order"].ToObject<string>() : "";
            // Only the exact lowercase "asc" gives ascending order. "desc", "ASC", an empty value
            // or a missing key all set asc to false.
            asc = order == "asc" ? true : false;

            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderByExp = e => e.sheet_no;
                        break;
                    case "approved":
                        // Value-typed fields are wrapped in an anonymous object, so the lambda
                        // returns a reference type without a boxing Convert node in the expression
                        // tree. String fields such as sheet_no and branch_name need no wrapper.
                        orderByExp = e => new { approved = e.approved };
                        break;
                    case "branch_name":
                        orderByExp = e => e.branch_name;
                        break;
                    case "sup_name":
                        orderByExp = e => e.sup_name;
                        break;
                    case "oper_date":
                        orderByExp = e => new { oper_date = e.oper_date };
                        break;
                    case "sheet_amt":
                        orderByExp = e => new { sheet_amt = e.sheet_amt };
                        break;
                    default:
                        break;
                }
            }

            return orderByExp;
            
        }

        #endregion

        #region 系统配置

        protected override void BuildSubOrderSystemSetting(JObject setting)
        {
            // Base settings go in first. JObject.Add throws on a duplicate property name, so none
            // of the keys added below may already be set by the base.
            base.BuildSubOrderSystemSetting(setting);
            
            // These five values are copied as they stand from POAS properties into the settings
            // sent to the client.
            setting.Add(new JProperty("poValidDay", POAS.POValidDay));
            setting.Add(new JProperty("useMainSupply", POAS.UseMainSupply));
            setting.Add(new JProperty("promptInPriceLargerCost", POAS.PromptInPriceLargerCost));
            setting.Add(new JProperty("promptInPriceLargerInfoIn", POAS.PromptInPriceLargerInfoIn));
            setting.Add(new JProperty("autoCalcPrice", POAS.AutoCalcPrice));
            setting.Add(new JProperty("purtaxinput", _poSet.PurTaxInput()));
            AuditBaseSetAppService as_info = new AuditBaseSetAppService();
            // The audit grant state is looked up for the "PO" sheet id on every call, through a
            // new AuditBaseSetAppService.
            setting.Add(new JProperty("isOpenAuditGrant", as_info.GetAuGrantBySheetId("PO")));

            //是否允许在下单时录入重复商品
            SysSettingService sysSetService = new SysSettingService();
            // repeat_item_no defaults to "0", so repeated items stay disallowed unless the
            // variable is exactly "1".
            var isRepeatItemNo = sysSetService.GetSystemValByVarId("repeat_item_no", "0") == "1";
            setting.Add(new JProperty("repeatItemNo", isRepeatItemNo));

            //采购单优先按供货商要货 0按商品优先，1按供货商优先
            var isGetItemsFirstBySupply = sysSetService.GetSystemValByVarId("get_items_first_bySupply", "1") == "1";
            // get_items_first_bySupply defaults to "1", so supplier-first is on unless the
            // variable holds something other than "1".
            setting.Add(new JProperty("getItemsFirstBySupply", isGetItemsFirstBySupply));

        }

        #endregion

        #region 导出查询

        protected override void FilterExportCols(JObject data, string sheetNo, DataTable dt)
        {
            // package_ratio is dropped before the base filter runs, so it never reaches this sheet
            // type's export. Tables without that column are untouched.
            if (dt.Columns.Contains("package_ratio")) dt.Columns.Remove("package_ratio");
            base.FilterExportCols(data, sheetNo, dt);
        }

        #endregion

        protected override void ResumDetailDTO(ref PODetailDTO item)
        {
            // The base recalculation runs first, so the derived sale total uses the item's values
            // after the base has adjusted them.
            base.ResumDetailDTO(ref item);
            // A missing price or quantity counts as zero. For example, price 2.5 and quantity 4
            // give 10, while a null price gives 0.
            item.sale_total = item.sale_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
        }

        /// <summary>
        /// 验证商品库存是否超限
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO VerifyItemLimit([FromBody]JObject data)
        {
            // Checks whether the quantities on an unsaved sheet would push stock past the
            // configured limits. Every outcome, exceptions included, comes back in the response
            // body rather than as an HTTP error.
            BaseResponseDTO retDTO = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }

                if (data["branchNo"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }

                if (data["details"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "details");
                    return retDTO;
                }

                bool isLimit = false;
                bool isOnlyPrompt = false;
                // The branch number's length decides which pair of system variables governs the
                // check.
                string branchNo = data["branchNo"].ToString();

                string branchNos = null;
                // A four-character branch number reads DySheet_in_limit and Dy_only_prompt, and
                // expands to the branch list returned by POAS.GetBranchNos. Any other length reads
                // Purchase_in_limit and Pur_only_prompt and checks only that branch.
                if (branchNo.Length == 4)
                {
                    //按如下两个参数进行判断
                    isLimit = sysSet.GetSystemValByVarId("DySheet_in_limit", "0").Equals("1");
                    isOnlyPrompt = sysSet.GetSystemValByVarId("Dy_only_prompt", "0").Equals("1");
                    List<string> branchNosTmp = POAS.GetBranchNos(branchNo);
                    // Branches are joined with "','", so A and B become A','B. A single branch
                    // gets no separator, and an empty list gives an empty string, which is
                    // rejected below.
                    branchNos = string.Join("','", branchNosTmp);
                }
                else
                {
                    //按如下两个参数进行判断
                    isLimit = sysSet.GetSystemValByVarId("Purchase_in_limit", "0").Equals("1");
                    isOnlyPrompt = sysSet.GetSystemValByVarId("Pur_only_prompt", "0").Equals("1");
                    branchNos = branchNo;
                }
                // An expansion with no branches, or a blank branch number, is reported as a
                // missing branchNo.
                if (string.IsNullOrWhiteSpace(branchNos))
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "branchNo");
                    return retDTO;
                }
                // With the limit switch off, nothing is checked and the request succeeds.
                if (isLimit)
                {
                    //如果限制商品库存，则检查商品的库存限制情况
                    //从传入数据构建
                    List<PODetailDTO> details = data["details"].Select(a => new PODetailDTO
                    {
                        item_no = SIConverter.TryStr(a["item_no"]),
                        real_qty = SIConverter.TryDec(a["real_qty"]),
                        send_qty = SIConverter.TryDec(a["send_qty"])
                    }).ToList();

                    // Only rows with a positive real or send quantity are checked. A null quantity
                    // compares as false, so a row whose quantities are both null or zero is
                    // skipped. If no rows remain, success is returned without calling the service.
                    List<PODetailDTO> checkDTOS = details.Where(t => t.real_qty > 0 || t.send_qty > 0).ToList();
                    if (checkDTOS == null || checkDTOS.Count == 0)
                    {
                        retDTO.success = true;
                        return retDTO;
                    }

                    bool allCorrect = false;
                    string retMsg;
                    // The service returns overall pass or fail and fills retMsg with its
                    // explanation. The code below then appends a save-failed or continue-question
                    // suffix to that message.
                    allCorrect = POAS.IsVerifyMaxStock_qty(branchNos, checkDTOS, out retMsg);

                    // There are three outcomes. With prompting off, the result fails with a
                    // save-failed message. With prompt-only on, it fails with a continue question
                    // and focus field "F". When every item passes, it succeeds.
                    if (!allCorrect && !isOnlyPrompt)
                    {
                        retDTO.success = false;
                        retDTO.message = retMsg + "，保存失败！";
                        return retDTO;
                    }
                    else if (!allCorrect && isOnlyPrompt)
                    {
                        if (isOnlyPrompt)
                        {
                            retDTO.success = false;
                            retDTO.message = retMsg + "，是否继续？";
                            // Focus field "F" travels with the prompt-only failure; the hard
                            // failure above carries no focus.
                            retDTO.focus = new FocusHelper
                            {
                                field = "F"
                            };
                        }
                    }
                    else
                    {
                        retDTO.success = true;
                    }
                    return retDTO;

                }
                else
                {
                    retDTO.success = true;
                    return retDTO;
                }
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        /// <summary>
        /// 验证多个采购单的商品最大库存是否超限
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponseDTO VerifyItemsLimit([FromBody]JObject data)
        {
            // Bulk variant that checks saved sheets one by one through POAS.IsVerifyMaxStocks. It
            // always reads Purchase_in_limit and Pur_only_prompt, never the four-character branch
            // pair.
            BaseResponseDTO retDTO = new BaseResponseDTO();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }

                if (data["sheetNoList"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "sheetNoList");
                    return retDTO;
                }

                // sheetNoList must deserialize as a list of strings, or the conversion throws and
                // the catch below reports the error message.
                List<string> sheetNoList = data["sheetNoList"].ToObject<List<string>>();
                var settings = sysSet.GetSystemValByVarId("Purchase_in_limit", "0");
                var isLimit = settings.Equals("1");
                var isOnlyPrompt = sysSet.GetSystemValByVarId("Pur_only_prompt", "0").Equals("1");

                if (isLimit)
                {
                    List<string> cantApproveSheetNos = new List<string>();
                    foreach (string sheetNo in sheetNoList)
                    {
                        // Every sheet is checked even after a failure, so the message lists all
                        // failing sheet numbers. For example, two failures out of three give
                        // [PO1,PO3].
                        if (!POAS.IsVerifyMaxStocks(sheetNo))
                        {
                            cantApproveSheetNos.Add(sheetNo);
                        }
                    }

                    if (cantApproveSheetNos != null && cantApproveSheetNos.Count > 0)
                    {
                        string cantApproveSheetNosStr = string.Join(",", cantApproveSheetNos);
                        // The two failure branches differ only in wording and in setting focus
                        // field "F", which sets the prompt case apart from the blocking one.
                        if (!isOnlyPrompt)
                        {
                            retDTO.success = false;
                            retDTO.message = "[" + cantApproveSheetNosStr + "]库存量将超过设置的商品存量指标，不可保存！";
                            return retDTO;
                        }
                        else
                        {
                            retDTO.success = false;
                            retDTO.message = "[" + cantApproveSheetNosStr + "]库存量将超过设置的商品存量指标，是否继续？";
                            retDTO.focus = new FocusHelper
                            {
                                field = "F"
                            };
                            return retDTO;
                        }
                    }
                    else
                    {
                        retDTO.success = true;
                        return retDTO;
                    }
                }
                else
                {
                    retDTO.success = true;
                    return retDTO;
                }
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        #region 订单详细

        /// <summary>
        /// 查询供应商信息
        /// </summary>
        /// <param name="data">
        ///     data:{
        ///         supcust_no:string 供应商编码
        ///     }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public QueryOneResponseDTO<t_bd_supcust_info> QuerySupply([FromBody]JObject data)
        {
            QueryOneResponseDTO<t_bd_supcust_info> retDTO = new QueryOneResponseDTO<t_bd_supcust_info>();
            try
            {
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }

                if (data["supcust_no"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "supcust_no");
                    return retDTO;
                }
                // A new SupplyService is created on every call, and the supplier returned by
                // GetSupply is passed back unchanged.
                ISupplyService supplyService = new SupplyService();
                var supcustNo = data["supcust_no"].ToObject<string>();
                retDTO.data = supplyService.GetSupply(supcustNo);
                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                retDTO.data = null;
                return retDTO;
            }
        }

        /// <summary>
        /// 根据接入的商品编码
        /// </summary>
        /// <param name="data">
        ///     data:{
        ///         itemNo:string 商品编码
        ///     }
        /// </param>
        /// <returns></returns>
        [HttpPost]
        public JObject ItemConvert([FromBody]JObject data)
        {
            JObject retJo = new JObject();
            // Unlike the other endpoints, the argument checks here sit outside the try; only the
            // conversion itself is guarded.
            if (data == null)
            {
                retJo.Add(new JProperty("success", false));
                retJo.Add(new JProperty("message", string.Format(Message.ArgNull, "data")));
                return retJo;
            }

            if (data["itemNo"] == null)
            {
                retJo.Add(new JProperty("success", false));
                retJo.Add(new JProperty("message", string.Format(Message.ArgNull, "itemNo")));
                return retJo;
            }

            try
            {
                var itemNo = data["itemNo"].ToObject<string>();

                // The service's converted item number is returned under itemNo, with success set
                // to true.
                string retItemNo = POAS.ItemConvert(itemNo);

                retJo.Add(new JProperty("itemNo", retItemNo));
                retJo.Add(new JProperty("success", true));
                return retJo;
            }
            catch (Exception ex)
            {
                retJo.Add(new JProperty("success", false));
                retJo.Add(new JProperty("message", ex.Message));
                return retJo;
            }
        }
        #endregion
        #region 查询列表


        /// <summary>
        /// 分页查询订单
        /// </summary>
        /// <param name="data">
        /// request:{
        ///     fromDate:string 可选 单据起始日期
        ///     toDate:string 可选 单据终止日期
        ///     rows:int 分页大小
        ///     page:int 页号
        /// }
        /// </param>
        /// <returns>
        /// POOrderListResponseDTO
        /// </returns>
        [HttpPost]
        [MultiCheckActionFilter]
        public override GridResponseDTO<POOrderDTO> QueryOrders([FromBody]JObject data)
        {
            var retDTO = new GridResponseDTO<POOrderDTO>();
            try
            {
                #region 检查请求数据是否合法
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }

                if (data["rows"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "rows");
                    return retDTO;
                }

                if (data["page"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "page");
                    return retDTO;
                }
                #endregion

                // rows and page are read as nullable ints. When loadAll is true, both are cleared
                // so the query runs without paging.
                var rows = data["rows"].ToObject<int?>();
                var page = data["page"].ToObject<int?>();
                var isLoadAll = data["loadAll"] != null ? data["loadAll"].ToObject<bool>() : false;
                if (isLoadAll)
                {
                    page = null;
                    rows = null;
                }

                int count;
                bool isAsc;

                // Uses the same where and order builders as the export endpoint, so the list and
                // its export filter and sort identically.
                var lstWhere = CreateWhereExpression(data);
                var orderbyExp = CreateOrderByExpression(data, out isAsc);

                var lstOrders = _sheetAS.GetOrdersByWhere(lstWhere, string.Empty, page, rows, orderbyExp, isAsc, out count);
                if (isLoadAll)
                {
                    // With loadAll, the total is the number of rows returned rather than the count
                    // reported by the query.
                    count = lstOrders.Count;
                }

                // A null or empty result leaves rows untouched, and total still carries the count.
                if (lstOrders != null && lstOrders.Count > 0)
                {
                    retDTO.rows.AddRange(lstOrders);
                }

                retDTO.total = count;
                return retDTO;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }
        }

        /// <summary>
        /// 分页查询订单,并生成Excel文件
        /// </summary>
        /// <param name="data">
        /// request:{
        ///     pageFlag:string 可选 页面标识
        ///     fromDate:string 可选 单据起始日期
        ///     toDate:string 可选 单据终止日期
        /// }
        /// </param>
        /// <returns>查询结果集</returns>
        [HttpPost]
        public override ExportResponseDTO ExportQuery([FromBody]JObject data)
        {
            ExportResponseDTO exportDTO = new ExportResponseDTO();
            try
            {
                #region 检查请求数据是否合法
                if (data == null)
                {
                    exportDTO.success = false;
                    exportDTO.message = string.Format(Message.ArgNull, "data");
                    return exportDTO;
                }

                if (data["gridFlag"] == null)
                {
                    exportDTO.success = false;
                    exportDTO.message = string.Format(Message.ArgNull, "gridFlag");
                    return exportDTO;
                }
                #endregion

                string filePath = string.Empty;
                // gridFlag also serves as the page flag that selects formatting, column filtering
                // and the grid name written into the workbook.
                string pageFlag = data["gridFlag"].ToObject<string>();
                var lstWhere =  CreateWhereExpression(data);
                bool isAsc;
                var orderbyExp = CreateOrderByExpression(data, out isAsc);
                int totalCount;
                // The request's page and rows keys are not read here; 0 and null are passed
                // instead.
                var lstOrders = _sheetAS.GetOrdersByWhere(lstWhere , "", 0, null, orderbyExp, isAsc, out totalCount);

                // An empty result fails with a no-data message and an empty file path, so no
                // workbook is created.
                if (lstOrders.Count() == 0)
                {
                    exportDTO.success = false;
                    exportDTO.filePath = string.Empty;
                    exportDTO.message = "没有数据导出！";
                    return exportDTO;
                }

                // The rows become a DataTable, and formatting and column filtering are applied to
                // it in place. CreateExcel then writes the file, and its path is returned.
                DataTable dt = lstOrders.ToDataTable();
                FormatExportQueryData(pageFlag, dt);

                FilterExportCols(data, pageFlag, dt);

                Dictionary<string, JToken> sheetInfo = new Dictionary<string, JToken>();
                sheetInfo.Add("queryGridName", BusAS.GetQueryGridName(pageFlag));

                filePath = BusAS.CreateExcel(dt, sheetInfo);

                exportDTO.success = true;
                exportDTO.filePath = filePath;
                return exportDTO;
            }
            catch (Exception ex)
            {
                exportDTO.success = false;
                exportDTO.message = ex.Message;
                return exportDTO;
            }
        }

        #endregion

        #region 审核单据
        /// <summary>
        /// 审核前操作 如获得审核锁
        /// </summary>
        /// <param name="data">
        ///     data{
        ///         sheetNoList : [string] 单据编号列表
        ///     }
        /// </param>
        /// <returns>
        ///     ApproveSheetsResponseDTO {
        ///         success : bool 
        ///         message : string 
        ///     }
        /// </returns>
        [HttpPost]
        public virtual ApproveSheetsResponseDTO BeforeApproveSheets([FromBody]JObject data)
        {
            ApproveSheetsResponseDTO retDTO = new ApproveSheetsResponseDTO();

            try
            {
                #region 检查请求数据是否合法
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }

                if (data["sheetNoList"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "sheetNoList");
                    return retDTO;
                }
                #endregion

                string retMsg="";
                // All sheet numbers are joined with commas into a single service call, so A and B
                // become "A,B". The service's message is returned as it stands.
                List<string> sheetNoList = data["sheetNoList"].ToObject<List<string>>();
                POAS.BeforeApproveSheets(string.Join(",", sheetNoList), CurrentOperId, CurrentBranchNo , ref retMsg);
                retDTO.message = retMsg;
            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }

            return retDTO;
        }

        /// <summary>
        /// 审核单据编号列表中的所有单据
        /// </summary>
        /// <param name="data">
        ///     data{
        ///         sheetNoList : [string] 单据编号列表
        ///     }
        /// </param>
        /// <returns>
        ///     ApproveSheetsResponseDTO {
        ///         success : bool 
        ///         message : string 
        ///     }
        /// </returns>
        [HttpPost]
        public virtual ApproveSheetsResponseDTO ApproveSheets([FromBody]JObject data)
        {
            ApproveSheetsResponseDTO retDTO = new ApproveSheetsResponseDTO();

            try
            {
                #region 检查请求数据是否合法
                if (data == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "data");
                    return retDTO;
                }

                if (data["sheetNoList"] == null)
                {
                    retDTO.success = false;
                    retDTO.message = string.Format(Message.ArgNull, "sheetNoList");
                    return retDTO;
                }
                #endregion

                string retMsg = "";
                List<string> sheetNoList = data["sheetNoList"].ToObject<List<string>>();
                List<string> sucApSheetNoList = new List<string>();
                // Sheets are approved one at a time, in list order. The first failure stops the
                // loop and returns the service message, followed by the sheet numbers already
                // approved. This method does not undo those earlier approvals.
                foreach (var sheetNo in sheetNoList)
                {
                    if (!POAS.ApproveSheets(sheetNo, CurrentOperId, CurrentBranchNo,ref retMsg))
                    {
                        retDTO.success = false;
                        retDTO.message = retMsg;
                        if (sucApSheetNoList.Count > 0)
                        {
                            var sucSheetNosMsg = string.Join(",", sucApSheetNoList);
                            retDTO.message += "单据[" + sucSheetNosMsg + "]审核成功。";
                        }
                        return retDTO;
                    }
                    // A sheet is recorded only after it passes, so a failure message names exactly
                    // the earlier successes.
                    sucApSheetNoList.Add(sheetNo);
                }


            }
            catch (Exception ex)
            {
                retDTO.success = false;
                retDTO.message = ex.Message;
                return retDTO;
            }

            return retDTO;
        }

        #endregion
    }
}
