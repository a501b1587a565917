namespace EVMETOR.ISHOP4.WEBSERVICE.Model.Vip
{
    /// <summary>
    /// A stored-value payment of sale flow_no: pay_amt is taken from the card's balance.
    /// </summary>
    public class SavCardAddAmtBySpecialDTO
    {
        public string card_id { get; set; }

        public string branch_no { get; set; }

        public string flow_no { get; set; }

        public string oper_id { get; set; }

        public decimal pay_amt { get; set; }

        public string memo { get; set; }
    }
}
