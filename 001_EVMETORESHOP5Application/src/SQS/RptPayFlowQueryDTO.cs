/*
 * Carries one payment-flow row, filled by DataTableToDTO from the view columns of the same names.
 * It also serves as the summary row in CreateReportSum, where only sale_amount and pay_amount are
 * set. Its rn row number is inherited from BaseReportDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.SQS
{
    public class RptPayFlowQueryDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string flow_no { get; set; }

        public DateTime? oper_date { get; set; }

        public string sell_way { get; set; }

        public decimal? sale_amount { get; set; }
        public string pay_way { get; set; }

        public decimal? pay_amount { get; set; }

        public string card_no { get; set; }

        public string card_id { get; set; }

        public string vip_no { get; set; }

        public string vip_name { get; set; }

        public string oper_id { get; set; }

        public string oper_name { get; set; }

        public string sale_man { get; set; }

        public string sale_name { get; set; }

        public string voucher_no { get; set; }


    }
}
