/*
 * Returns open branches (IsClose not "1") as BranchDTO rows, together with the total count before
 * paging. The query first narrows by search text and class prefix. It then applies either area
 * rules or rules based on the login branch's visibility, and after that the trade-type include,
 * exclude and exact filters. Finally it left-joins each branch's applying branch and pages the
 * rows by id. Every filter is composed onto one deferred query, so nothing runs until Count or
 * ToList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType,
            bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes,
            string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0",string isRptQuery="0",string queryType="")
        {
            // A chainStoreType of "2" is handled as "1" in the switches below. isChain remembers
            // it, which forces chain filtering for head-office logins even when the operator holds
            // the super grant.
            var isChain = false;
            if (chainStoreType == "2") {
                isChain = true;
                chainStoreType = "1";
            }
            var objs = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");

            // Both query and clsNo are trimmed before checking, so neither may be null.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // A row matches when the text appears anywhere in either its branch number or its
                // branch name.
                objs = objs.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // This is a prefix match: clsNo "01" keeps class "0101" but drops "0201".
                objs = objs.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // The area number is compared with the start of the class number. For example,
                // areaNo "02" checks the first two characters of branch_clsno.
                objs = objs.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                // These are the numbers of trade type "1" units, which are compared with the first
                // four characters of each branch number.
                var branches =
                    Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "1":
                        // Case "1" keeps only direct head-office children that are not type "1"
                        // and do not sit under a type-1 unit's four-character prefix. Type "8" is
                        // removed as well.
                        objs = objs.Where(e => e.branch_header == "0000" &&
                                               e.trade_type != "1" && !branches.Contains(e.branch_no.Substring(0, 4)));
                        string[] arr = { "1", "8" };
                        objs = objs.Where(s => !arr.Contains(s.trade_type));
                        break;
                    case "0":
                        // Case "0" keeps direct head-office children plus anything under a type-1
                        // unit's prefix, but excludes type "8".
                        objs = objs.Where(e => e.branch_header == "0000" ||
                                               branches.Contains(e.branch_no.Substring(0, 4)));
                        string[] tmparr = { "8" };
                        objs = objs.Where(s => !tmparr.Contains(s.trade_type));
                        break;
                }
            }
            else
            {
                //非总店权限
                if (loginBranchNo.Trim() != "0000")
                {
                    // A type-1 login sees branches under its own four-character prefix and also
                    // branches whose header is the login branch.
                    if (loginTradeType == "1")
                    {
                        //如果是连锁门店单位，只可以看本单位的
                        objs = objs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                    }
                    else if (isRptQuery == "0")
                    {
                        //如果是正常门店单位，只可以看本单位的
                        objs = objs.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                    else
                    {
                        //如果是正常门店单位，则增加报表查询的功能，可以看整个jvp的
                        var lb = new { branch_header = Repository.t_bd_branch_info.Where(b => b.branch_no == loginBranchNo.Trim()).Select(b => b.branch_header) };
                        // lb wraps the login branch's header as a query. A branch is kept when the
                        // four-character prefix of its header or of its number equals that header.
                        objs = objs.Where(e => lb.branch_header.Contains(e.branch_header.Substring(0, 4)) || lb.branch_header.Contains(e.branch_no.Substring(0, 4)));
                    }
                }
                else //总店权限
                {
                    // A head-office operator with the super grant, when isChain is false, keeps
                    // every branch. Any chainStoreType other than "0" or "1" adds no filter.
                    if (_operGrant.SuperGrant_flag(currentOperId) == false || isChain) //指定操作不适用总店权限
                    {
                        var branches =
                            Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        switch (chainStoreType)
                        {
                            case "1":
                                objs = objs.Where(e => e.branch_header == "0000" &&
                                                       e.trade_type != "1" && !branches.Contains(e.branch_no.Substring(0, 4)));
                                break;
                            case "0":
                                objs = objs.Where(
                                    e => (e.branch_header == "0000" || (branches.Contains(e.branch_no.Substring(0, 4)))));
                                break;
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // Values are separated by pipes. For example, "1|5" keeps only trade types 1 and
                // 5.
                var arr = contrainTradeTypes.Split('|').ToList();
                objs = objs.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // This drops branches whose matching row, joined on the trimmed number, has a
                // trade type in the pipe-separated exclude list.
                objs = from q1 in objs
                       join r in Repository.t_bd_branch_info.Where(
                           t =>
                               ((!contrainTradeTypes.Contains("5") &&
                                 t.branch_no.Trim().Length == 4) ||
                                true) &&
                               !arr.Contains(t.trade_type))
                       on q1.branch_no.Trim() equals r.branch_no.Trim()
                       select q1;
            }
            //门店类型过滤条件
            if (!string.IsNullOrEmpty(queryType))
            {
                // The trade type must equal the trimmed queryType exactly.
                objs = objs.Where(s => s.trade_type == queryType.Trim());
            }
            
            
            // The applying branch name and number are filled in only when the referenced branch
            // itself has a non-empty apply_branch_no. Otherwise they stay null.
            var v = from s in Repository.t_bd_branch_info where s.apply_branch_no != "" && s.apply_branch_no != null select s;
            var result = from t in objs
                         join b in v on t.apply_branch_no equals b.branch_no into left1
                         from l1 in left1.DefaultIfEmpty()
                         select new BranchDTO { id = t.branch_no, name = t.branch_name, man = t.branch_man, tel = t.branch_tel, apply_branch_no = l1.branch_no, apply_branch_name = l1.branch_name };
            // total counts every filtered row, independent of paging.
            total = result.Count();
            if (pageIndex != null && pageSize != null)
            {
                var sres = result.OrderBy(i => i.id);
                // pageIndex starts at 1. For example, pageSize 20 with pageIndex 3 skips 40 rows
                // and takes the next 20.
                return sres.Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize).ToList();
            }
            else
            {
                // Without paging, the rows are returned with no ordering applied.
                return result.ToList();
            }
        }
    }
}
