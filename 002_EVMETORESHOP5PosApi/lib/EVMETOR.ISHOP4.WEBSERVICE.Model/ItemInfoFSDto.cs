namespace EVMETOR.ISHOP4.WEBSERVICE.Model
{
    /// <summary>
    /// An item of the fashion store (t_bd_item_info) as the POS enters it: its codes, prices and
    /// its colour group, size group, material and lining. item_zjm is the mnemonic code.
    /// </summary>
    public class ItemInfoFSDto
    {
        public string item_no { get; set; }

        public string item_subno { get; set; }

        public string barcode { get; set; }

        public string item_name { get; set; }

        public string item_zjm { get; set; }

        public string item_clsno { get; set; }

        public string item_brand { get; set; }

        public string main_supcust { get; set; }

        public string unit_no { get; set; }

        public string item_size { get; set; }

        public string year_no { get; set; }

        public string season_no { get; set; }

        public decimal? price { get; set; }

        public decimal? sale_price { get; set; }

        public decimal? vip_price { get; set; }

        public string color_group { get; set; }

        public string size_group { get; set; }

        public string mater_no { get; set; }

        public string lining_no { get; set; }
    }
}
