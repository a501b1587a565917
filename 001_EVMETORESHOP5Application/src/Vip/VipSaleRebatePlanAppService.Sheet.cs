/*
 * Handles VIP sale rebate plan sheets: two lookups of member types limited to rows with
 * saving_flag "1", each able to put an "ALL" choice at the top of the list, plus edit, delete,
 * approve and stop operations on plans. Every write follows one pattern: read the current rows,
 * open a database transaction, let a validate hook reject the call with a rollback, apply the
 * changes, call Save once, then commit. Null data throws ArgumentNullException before the try
 * block. Any later exception is caught, its message is copied into the ref error parameter, and
 * the method returns null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipSaleRebatePlanAppService : EVMETOR.ESHOP5.Application.Core.BaseInfoAppService<VipSaleRebatePlanDTO, VipSaleRebatePlanDetailDTO, t_vip_rebate_plan_master>
    {
        //查询会员级别
        public List<VipTypeDTO> QueryVipTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin, bool isShowAllOption = false)
        {
            // Each expression added here is passed to Repository.Query.
            List<Expression<Func<t_rm_vip_type, bool>>> lstWhere = new List<Expression<Func<t_rm_vip_type, bool>>>();

            // query must be non-null because it is trimmed before the emptiness test;
            // whitespace-only input adds no text filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Substring match on either the type id or the type name.
                lstWhere.Add(e => e.type_id.Contains(query.Trim()) || e.type_name.Contains(query.Trim()));
            }

            lstWhere.Add(e => e.saving_flag == "1");
            // Paging and the out total come from Repository.Query, so total counts only database
            // rows and never the "ALL" entry added below.
            IQueryable<t_rm_vip_type> vipTypes = this.Repository.Query(lstWhere, e => e.type_id, true, pageIndex, pageSize, out total);

            // The projection trims the type name; id and memo are passed through as stored.
            IQueryable<VipTypeDTO> dtoQuery = vipTypes.Select(e => new VipTypeDTO
            {
                id = e.type_id,
                name = e.type_name.Trim(),
                memo=e.memo
            });

            if (isShowAllOption)
            {
                List<VipTypeDTO> results = new List<VipTypeDTO>();

                results.AddRange(dtoQuery.ToList());
                if (!string.IsNullOrEmpty(query))
                {
                    // The check is whether the typed text is part of "ALL", ignoring case: "al"
                    // becomes "AL", which is in "ALL", so the option is added, while "x" is not. A
                    // whitespace-only query trims to "", which "ALL" contains, so it also gets the
                    // option.
                    if ("ALL".Contains(query.Trim().ToUpper()))
                    {
                        // Inserted at index 0 so the "ALL" choice comes before the paged rows.
                        results.Insert(0, new VipTypeDTO { id = "ALL", name = "ALL" });
                    }
                }
                else
                {
                    // With no query text, the "ALL" choice is always offered.
                    results.Insert(0, new VipTypeDTO { id = "ALL", name = "ALL" });
                }

                return results;
            }
            else
            {
                return dtoQuery.ToList();
            }
        }

        //查询会员级别
        public List<VipTypeDTO> QueryVipTypeById(string id, string currentAreaNo = null, bool isShowAllOption = false)
        {
            // A null id throws here. An empty or whitespace-only id returns null, not an empty
            // list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            List<Expression<Func<t_rm_vip_type, bool>>> lstWhere = new List<Expression<Func<t_rm_vip_type, bool>>>();

            if (!string.IsNullOrEmpty(currentAreaNo))
            {
                // Matches types assigned to this specific area, compared case-insensitively, and
                // excludes the shared "ALL" class.
                Expression<Func<t_rm_vip_type, bool>> qAreaForShop = e => e.branch_clsno.ToUpper() != "ALL" && e.branch_clsno.ToUpper() == currentAreaNo.ToUpper();
                // A separate count query picks the filter. If the area has its own types, only
                // those are used; otherwise only types whose branch_clsno is "ALL" are used. With
                // no currentAreaNo, neither filter applies.
                if (this.Repository.t_rm_vip_type.Count(qAreaForShop) > 0)
                {
                    lstWhere.Add(qAreaForShop);
                }
                else
                {
                    lstWhere.Add(t => t.branch_clsno.ToUpper() == "ALL");
                }
            }
            // Contains, not equality, so id "01" also matches "101" and "0102".
            lstWhere.Add(t => t.type_id.Contains(id.Trim()));
            lstWhere.Add(e => e.saving_flag == "1");

            // Applying each Where in turn combines all the conditions with AND.
            IQueryable<t_rm_vip_type> vipTypes = this.Repository.t_rm_vip_type.Select(o => o);
            foreach (var whereItem in lstWhere)
            {
                vipTypes = vipTypes.Where(whereItem);
            }

            IQueryable<VipTypeDTO> dtoQuery = vipTypes. OrderBy(o => o.type_id)
                           .Select(o => new VipTypeDTO
                           {
                               id = o.type_id,
                               name = o.type_name.Trim(),
                               memo=o.memo
                           });

            if (isShowAllOption)
            {
                List<VipTypeDTO> results = new List<VipTypeDTO>();

                results.AddRange(dtoQuery.ToList());
                // Same rule as in QueryVipTypes: id "a" uppercases to "A", which "ALL" contains,
                // so the "ALL" entry is prepended. id here is never empty because of the early
                // return above.
                if (!string.IsNullOrEmpty(id) && "ALL".Contains(id.Trim().ToUpper()))
                {
                    results.Insert(0, new VipTypeDTO { id = "ALL", name = "ALL" });
                }

                return results;
            }
            else
            {
                return dtoQuery.ToList();
            }

        }


        /// <summary>
        /// Replaces the plan master and fully rewrites its branch, range and exclude rows; returns
        /// the same data object on success, or null with error set.
        /// </summary>
        public override VipSaleRebatePlanDetailDTO Modify(VipSaleRebatePlanDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // The plan_no of the built entity keys every detail row that is created, read and
                // removed below.
                var entity = CreateUpdateMaster(data);
                var branchDtos = data.branchdetail;
                List<t_vip_rebate_plan_branch> branchDetails = new List<t_vip_rebate_plan_branch>();
                List<t_vip_rebate_plan_branch> existingBranchDetails = new List<t_vip_rebate_plan_branch>();
                var rangeDtos = data.rangedetail;
                List<t_vip_rebate_plan_range> rangeDetails = new List<t_vip_rebate_plan_range>();
                List<t_vip_rebate_plan_range> existingRangeDetails = new List<t_vip_rebate_plan_range>();
                var excludeDtos = data.extdetail;
                List<t_vip_rebate_plan_exclude> excludeDetails = new List<t_vip_rebate_plan_exclude>();
                List<t_vip_rebate_plan_exclude> existingExcludeDetails = new List<t_vip_rebate_plan_exclude>();

                // When a detail list is null or empty, the new list stays empty, so every existing
                // row of that kind is deleted and none are added.
                if (branchDtos != null && branchDtos.Count() > 0)
                {
                    branchDetails = branchDtos.Select(t => CreateBranchDetails(t, entity.plan_no)).ToList();
                }
                if (rangeDtos != null && rangeDtos.Count() > 0)
                {
                    rangeDetails = rangeDtos.Select(t => CreateRangeDetails(t, entity.plan_no)).ToList();
                }
                if (excludeDtos != null && excludeDtos.Count() > 0)
                {
                    excludeDetails = excludeDtos.Select(t => CreateExtDetails(t, entity.plan_no)).ToList();
                }
                // Current detail rows are loaded before the transaction so they can be removed as
                // a whole set.
                existingBranchDetails = Repository.t_vip_rebate_plan_branch.Where(t => t.plan_no == entity.plan_no).ToList();
                existingRangeDetails = Repository.t_vip_rebate_plan_range.Where(t => t.plan_no == entity.plan_no).ToList();
                existingExcludeDetails = Repository.t_vip_rebate_plan_exclude.Where(t => t.plan_no == entity.plan_no).ToList();

                using (var trans = Repository.Database.BeginTransaction())
                {
                    // BeforeModify runs inside the transaction and before validation, so
                    // validation sees whatever it sets on the entity.
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    // The validator receives the new detail lists; when it fails, the transaction
                    // is rolled back and error holds whatever the validator wrote.
                    if (!ValidateBeforeModify(entity, branchDetails, rangeDetails, excludeDetails, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }
                    Repository.Update(entity);
                    // Remove-then-add for each detail table makes the submitted lists the complete
                    // new set, with no per-row matching.
                    if (existingBranchDetails != null && existingBranchDetails.Count() > 0)
                    {
                        Repository.Remove(existingBranchDetails);
                    }
                    if (branchDetails != null && branchDetails.Count() > 0)
                    {
                        Repository.Add(branchDetails);
                    }
                    if (existingRangeDetails != null && existingRangeDetails.Count() > 0)
                    {
                        Repository.Remove(existingRangeDetails);
                    }
                    if (rangeDetails != null && rangeDetails.Count() > 0)
                    {
                        Repository.Add(rangeDetails);
                    }
                    if (existingExcludeDetails != null && existingExcludeDetails.Count() > 0)
                    {
                        Repository.Remove(existingExcludeDetails);
                    }
                    if (excludeDetails != null && excludeDetails.Count() > 0)
                    {
                        Repository.Add(excludeDetails);
                    }
                    // One Save writes the master update and all six remove and add steps together.
                    Repository.Save();

                    // AfterModify runs before Commit, so its work shares the transaction. If it
                    // throws, the transaction is disposed without a commit and the catch reports
                    // the message.
                    AfterModify(entity, operId, operName, branchNo, branchName);
                    trans.Commit();
                }

                // Runs only after a successful commit and fills the caller's DTO in place.
                DealReturnDTOAfterModify(data, entity, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                // Only the top-level exception message is kept; inner exceptions are not reported.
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
                // The master entity is built from the DTO, while the detail rows are found by
                // data.plan_no.
                var entity = CreateEntityForDelete(data);
                var existingBranchDetails = Repository.t_vip_rebate_plan_branch.Where(t => t.plan_no == data.plan_no).ToList();
                var existingRangeDetails = Repository.t_vip_rebate_plan_range.Where(t => t.plan_no == data.plan_no).ToList();
                var existingExcludeDetails = Repository.t_vip_rebate_plan_exclude.Where(t => t.plan_no == data.plan_no).ToList();

                using (var trans = Repository.Database.BeginTransaction())
                {
                    // On a failed validation nothing is removed and false is returned with the
                    // validator's error.
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    // The master and its three detail sets are removed, then written by a single
                    // Save inside the transaction.
                    Repository.Remove(entity);
                    Repository.Remove(existingBranchDetails);
                    Repository.Remove(existingRangeDetails);
                    Repository.Remove(existingExcludeDetails);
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

        /// <summary>
        /// Marks an existing plan as approved through CreateApproveMaster, guarded by
        /// ValidateBeforeApprove.
        /// </summary>
        public virtual bool ApproveSheet(VipSaleRebatePlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // entity is null when no plan has this plan_no; it is passed to the validator as
                // is.
                var entity = Repository.t_vip_rebate_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    // Saved as one Update inside the same transaction as the validation.
                    var approvedMaster = CreateApproveMaster(entity, operId);
                    Repository.Update(approvedMaster);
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
        /// Same flow as ApproveSheet, but through ValidateBeforeStop and CreateStopMaster.
        /// </summary>
        public virtual bool StopSheet(VipSaleRebatePlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                // Looked up by plan_no alone; a missing plan reaches ValidateBeforeStop as null.
                var entity = Repository.t_vip_rebate_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    // Saved as one Update, and the transaction commits only after Save returns.
                    var stoppedMaster = CreateStopMaster(entity, operId);
                    Repository.Update(stoppedMaster);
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

        #endregion
    }
}
