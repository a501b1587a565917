namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A branch offered in a picker, with the branch it applies through.
    /// </summary>
    public class BranchDTO
    {
        public string id { get; set; }

        public string name { get; set; }

        public string man { get; set; }

        public string tel { get; set; }

        public string apply_branch_no { get; set; }

        public string apply_branch_name { get; set; }
    }

    /// <summary>
    /// An operator offered in a picker.
    /// </summary>
    public class OperDTO
    {
        public string id { get; set; }

        public string name { get; set; }
    }

    /// <summary>
    /// A payment way offered in a picker.
    /// </summary>
    public class PayWayDTO
    {
        public string pay_way { get; set; }

        public string pay_name { get; set; }

        public string pay_memo { get; set; }

        public decimal? rate { get; set; }
    }

    /// <summary>
    /// An item class offered in a picker; pid is the parent class.
    /// </summary>
    public class ItemClassDTO
    {
        public string id { get; set; }

        public string name { get; set; }

        public string pid { get; set; }
    }

    /// <summary>
    /// An item brand offered in a picker; pid is the parent brand.
    /// </summary>
    public class ItemBrandDTO
    {
        public string id { get; set; }

        public string name { get; set; }

        public string pid { get; set; }
    }
}
