namespace EVMETOR.ISHOP4.WEBSERVICE.Model.Vip
{
    /// <summary>
    /// A special top-up of a stored-value card: plus_amt is added to its balance.
    /// </summary>
    public class SavCardPlusAmtBySpecialDTO
    {
        public string card_id { get; set; }

        public string branch_no { get; set; }

        public string flow_no { get; set; }

        public string oper_id { get; set; }

        public decimal plus_amt { get; set; }

        public string memo { get; set; }
    }
}
