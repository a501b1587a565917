/*
 * Extends BaseReportAppService with a base for purchase reports over any report DTO type; each
 * instance creates its own OperGrantService, and subclasses can override IsJiaMengBranch to
 * classify branches.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购报表基础服务
    /// </summary>
    public abstract class BasePurchaseReportAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
    {
        private IOperGrantService _grantSrv;

        public BasePurchaseReportAppService()
        {
            _grantSrv = new OperGrantService();
        }

        /// <summary>
        /// Returns false for every branch_no, even null or empty, unless a derived report overrides
        /// it.
        /// </summary>
        protected virtual bool IsJiaMengBranch(string branch_no)
        {
            return false;
        }
    }
}
