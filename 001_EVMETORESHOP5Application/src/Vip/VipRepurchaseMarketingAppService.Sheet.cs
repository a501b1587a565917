/*
 * Saves repeat-purchase plans and moves them through approval and stopping. Insert and Modify
 * build the master and its coupon rows from the detail DTO before opening a transaction, then run
 * the inherited hooks around one Save and commit. ApproveSheet and StopSheet load the stored
 * master by plan_no, let a validator veto inside the transaction, then save the row produced by
 * CreateApproveMaster or CreateStopMaster. Every method throws on a null DTO, but turns any other
 * exception into a false or null result with the message in error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipRepurchaseMarketingAppService
    {
        /// <summary>
        /// Saves a new plan built by CreateNewMaster and its coupon lines (CreateDetails) in one
        /// transaction, in the order of the rebate plan service.
        /// </summary>
        public override VipRepurchaseMarketingDetailDTO Insert(VipRepurchaseMarketingDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // Master and coupon rows are built before the transaction opens; the rows take
                // master.plan_no, so CreateNewMaster must give the master its plan number.
                var master = CreateNewMaster(data, operId, branchNo);
                var certs = CreateCertDetails(data, master.plan_no);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    // BeforeInsert sees the master before Add, so any change it makes is what gets
                    // saved.
                    BeforeInsert(master, operId, operName, branchNo, branchName);
                    Repository.Add(master);
                    Repository.Add(certs);
                    // One Save writes the master and the coupon rows together. AfterInsert then
                    // runs while the transaction is still open, so a throw there rolls back the
                    // saved rows.
                    Repository.Save();
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    trans.Commit();
                }
                // Runs after the commit and changes the caller's own DTO in place; that same
                // object is returned.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                // The uncommitted transaction has already been disposed, and so rolled back; the
                // caller gets null and the message.
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Saves the plan built by CreateUpdateMaster; its coupon lines become exactly the
        /// submitted ones.
        /// </summary>
        public override VipRepurchaseMarketingDetailDTO Modify(VipRepurchaseMarketingDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var master = CreateUpdateMaster(data);
                var certs = CreateCertDetails(data, master.plan_no);
                // The existing rows are read before the transaction opens. All of them are removed
                // and the submitted set added, so a null or empty detail leaves the plan with no
                // coupons.
                var existingCerts = Repository.t_vip_repurchase_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();
                using (var trans = Repository.Database.BeginTransaction())
                {
                    BeforeModify(master, operId, operName, branchNo, branchName);
                    Repository.Update(master);
                    Repository.Remove(existingCerts);
                    Repository.Add(certs);
                    Repository.Save();
                    AfterModify(master, operId, operName, branchNo, branchName);
                    trans.Commit();
                }
                DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Only data.plan_no is read from the DTO; the approved state is built by
        /// CreateApproveMaster from the stored row.
        /// </summary>
        public virtual bool ApproveSheet(VipRepurchaseMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // Null when no plan has that number; it is passed on unchecked to the validator
                // and CreateApproveMaster.
                var entity = Repository.t_vip_repurchase_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    // Nothing has been written yet, so a veto rolls back an empty transaction and
                    // returns false with the error the validator set.
                    if (!ValidateBeforeApprove(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    Repository.Update(CreateApproveMaster(entity, operId));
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
        /// Same flow as ApproveSheet, with ValidateBeforeStop and CreateStopMaster; only
        /// data.plan_no is used.
        /// </summary>
        public virtual bool StopSheet(VipRepurchaseMarketingDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var entity = Repository.t_vip_repurchase_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    Repository.Update(CreateStopMaster(entity, operId));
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
        /// The plan's coupon lines as t_vip_repurchase_plan_cert rows; none when detail is null.
        /// </summary>
        private List<t_vip_repurchase_plan_cert> CreateCertDetails(VipRepurchaseMarketingDetailDTO data, string planNo)
        {
            // Each DTO line becomes one row through CreateDetails: three lines for plan P1 give
            // three rows keyed (P1, cert_code), and two lines with the same cert_code share a key,
            // so they cannot both be saved.
            return (data.detail ?? new List<VipRepurchaseMarketingCertDTO>()).Select(t => CreateDetails(t, planNo)).ToList();
        }
    }
}
