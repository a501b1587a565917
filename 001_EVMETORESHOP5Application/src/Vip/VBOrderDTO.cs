/*
 * Carries one plan record as plain properties with no logic: identifying and memo text, a validity
 * range, operator, confirm and stop stamps, display names, two decimal amounts and two status
 * flags. Only ConfirmDate and StopDate are nullable, so only those can stay unset.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using System;

    public class VBOrderDTO
    {
        public string PlanNo { get; set; }

        public string PlanName { get; set; }

        public string PlanMemo { get; set; }

        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }

        public string Weeks { get; set; }

        public string VipType { get; set; }

        public DateTime OperDate { get; set; }

        public string OperMan { get; set; }

        public DateTime? ConfirmDate { get; set; }

        public string ConfirmMan { get; set; }

        public DateTime? StopDate { get; set; }

        public string StopMan { get; set; }

        public string PlanTypeName { get; set; }

        public string DayTypeName { get; set; }

        public decimal DiscountValue { get; set; }

        public decimal MaxNum { get; set; }

        public bool IsApproved { get; set; }

        public bool IsStopped { get; set; }
    }
}
