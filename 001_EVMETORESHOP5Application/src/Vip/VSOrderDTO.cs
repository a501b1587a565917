/*
 * A plain sheet header with no logic: number, memo, validity range, VIP type, operator, confirm
 * and stop stamps, a day-type name and two status flags. Only ConfirmDate and StopDate are
 * nullable.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using System;

    public class VSOrderDTO
    {
        public string SheetNo { get; set; }

        public string SheetMemo { get; set; }

        public DateTime BeginDate { get; set; }

        public DateTime EndDate { get; set; }

        public string VipType { get; set; }

        public DateTime OperDate { get; set; }

        public string OperMan { get; set; }

        public DateTime? ConfirmDate { get; set; }

        public string ConfirmMan { get; set; }

        public DateTime? StopDate { get; set; }

        public string StopMan { get; set; }

        public string DayTypeName { get; set; }

        public bool IsApproved { get; set; }

        public bool IsStopped { get; set; }
    }
}
