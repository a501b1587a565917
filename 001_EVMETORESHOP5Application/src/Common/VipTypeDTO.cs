namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// A member level offered in a picker.
    /// </summary>
    public class VipTypeDTO
    {
        public string id { get; set; }

        public string name { get; set; }

        public string memo { get; set; }
    }
}
