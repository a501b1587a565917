/*
 * A plain line record keyed by SheetNo and ItemNo. All three decimal amounts are nullable and may
 * be absent.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VSDetailDTO
    {
        public string SheetNo { get; set; }

        public string ItemNo { get; set; }

        public string ItemName { get; set; }

        public decimal? SalePrice { get; set; }

        public decimal? VipQty { get; set; }

        public decimal? Ori_Sale_Price { get; set; }
    }
}
