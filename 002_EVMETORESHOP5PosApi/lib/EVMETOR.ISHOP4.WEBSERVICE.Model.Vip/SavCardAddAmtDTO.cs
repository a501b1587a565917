namespace EVMETOR.ISHOP4.WEBSERVICE.Model.Vip
{
    /// <summary>
    /// A recharge of a stored-value card: save_amt paid with pay_way at branch_no.
    /// </summary>
    public class SavCardAddAmtDTO
    {
        public string card_id { get; set; }

        public string branch_no { get; set; }

        public decimal save_amt { get; set; }

        public string pay_way { get; set; }
    }
}
