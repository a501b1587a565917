namespace EVMETOR.ISHOP4.WEBSERVICE.Model.Vip
{
    /// <summary>
    /// A member card.
    /// </summary>
    public class VipDTO
    {
        public string card_id { get; set; }
    }
}
