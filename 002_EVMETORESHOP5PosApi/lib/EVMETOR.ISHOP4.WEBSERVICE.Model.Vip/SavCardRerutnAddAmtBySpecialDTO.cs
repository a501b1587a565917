namespace EVMETOR.ISHOP4.WEBSERVICE.Model.Vip
{
    /// <summary>
    /// The refund of a stored-value payment of sale flow_no: ret_amt goes back to the card.
    /// </summary>
    public class SavCardRerutnAddAmtBySpecialDTO
    {
        public string card_id { get; set; }

        public string branch_no { get; set; }

        public string flow_no { get; set; }

        public string oper_id { get; set; }

        public decimal ret_amt { get; set; }

        public string memo { get; set; }
    }
}
