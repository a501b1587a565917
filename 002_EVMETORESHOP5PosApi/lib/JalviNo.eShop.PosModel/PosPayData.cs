namespace JalviNo.eShop.PosModel
{
    /// <summary>
    /// A member's points payment at the POS: pay_acc points of the card pay pay_amt of sale
    /// flow_no.
    /// </summary>
    public class PosPayData
    {
        public string card_id { get; set; }

        public string flow_no { get; set; }

        public string branch_no { get; set; }

        public string oper_id { get; set; }

        public decimal pay_acc { get; set; }

        public decimal pay_amt { get; set; }

        public string memo { get; set; }
    }
}
