using System;
using System.Data;

namespace EVMETOR.ISHOP4.WEBSERVICE
{
    /// <summary>
    /// Reference data the POS downloads. Brands, materials, linings, colours and sizes are codes
    /// of t_bd_base_code by type_no: 'PP' brand, 'CZ' material, 'LL' lining, 'YSZ' colour group,
    /// 'YS' colour, 'CMZ' size group, 'CM' size (a colour's or size's parent_id is its group).
    /// productCode names the calling product ("eShopFS5"); the codes are the same for every one.
    /// </summary>
    public partial class PosServiceBll
    {
        public DataTable GetItemCls()
        {
            return Query("SELECT item_clsno, item_clsname FROM t_bd_item_cls ORDER BY item_clsno");
        }

        public DataTable GetItemClsByID(string itemCls)
        {
            return Query("SELECT item_clsno, item_clsname FROM t_bd_item_cls WHERE item_clsno = @item_clsno", P("@item_clsno", itemCls));
        }

        public DataTable GetItemBrand()
        {
            return Codes("PP", null);
        }

        public DataTable GetItemBrandByID(string itemBrand)
        {
            return Query("SELECT code_id, code_name FROM t_bd_base_code WHERE type_no = 'PP' AND code_id = @code_id", P("@code_id", itemBrand));
        }

        public DataTable GetItemSeason(string productCode)
        {
            return Query("SELECT season_id, season_name FROM t_bd_season_code ORDER BY season_id");
        }

        public DataTable GetItemMater(string productCode)
        {
            return Codes("CZ", null);
        }

        public DataTable Getlining()
        {
            return Codes("LL", null);
        }

        public DataTable GetColorGroup()
        {
            return Codes("YSZ", null);
        }

        /// <summary>
        /// The colours of colour group colorGroup.
        /// </summary>
        public DataTable GetColorGroupDetail(string colorGroup, string productCode)
        {
            return Codes("YS", colorGroup);
        }

        public DataTable GetSizeGroup()
        {
            return Codes("CMZ", null);
        }

        /// <summary>
        /// The sizes of size group sizeGroup.
        /// </summary>
        public DataTable GetSizeGroupDetail(string sizeGroup)
        {
            return Codes("CM", sizeGroup);
        }

        /// <summary>
        /// The codes of a type (of one group when parentId is given), by code.
        /// </summary>
        private static DataTable Codes(string typeNo, string parentId)
        {
            string sql = "SELECT code_id, code_name, parent_id FROM t_bd_base_code WHERE type_no = @type_no";
            if (parentId != null)
            {
                sql += " AND parent_id = @parent_id";
            }
            return Query(sql + " ORDER BY code_id", P("@type_no", typeNo), P("@parent_id", parentId));
        }

        /// <summary>
        /// The counters with status strStatus ('0' open, '1' closed) and type strType; an empty
        /// condition takes every counter.
        /// </summary>
        public DataTable GetNormalCounterByStatus(string strStatus, string strType)
        {
            string sql = "SELECT counter_no, counter_name, supcust_no, counter_type, status FROM t_bd_counter WHERE 1 = 1";
            if (!string.IsNullOrEmpty(strStatus))
            {
                sql += " AND status = @status";
            }
            if (!string.IsNullOrEmpty(strType))
            {
                sql += " AND counter_type = @counter_type";
            }
            return Query(sql + " ORDER BY counter_no", P("@status", strStatus), P("@counter_type", strType));
        }

        /// <summary>
        /// The items with their own price for member type typeNo.
        /// </summary>
        public DataTable GetLeaguerTypeItemList(string typeNo)
        {
            return Query(@"SELECT t.type_id, t.item_no, i.item_name, i.sale_price, t.vip_price
FROM t_rm_vip_type_item t LEFT JOIN t_bd_item_info i ON i.item_no = t.item_no
WHERE t.type_id = @type_id ORDER BY t.item_no", P("@type_id", typeNo));
        }

        /// <summary>
        /// How the supplier sells ('1' buy-out, '2' consignment, '3' joint counter); "" for an
        /// unknown supplier.
        /// </summary>
        public string GetSupSaleWay(string supcustNo)
        {
            return Convert.ToString(Scalar("SELECT sale_way FROM t_bd_supcust_info WHERE supcust_no = @supcust_no AND supcust_flag = 'S'",
                P("@supcust_no", supcustNo)));
        }

        public DataTable GetSupCustInfoByID(string supcustNo)
        {
            return Query("SELECT supcust_no, supcust_flag, sup_name, sale_way FROM t_bd_supcust_info WHERE supcust_no = @supcust_no AND supcust_flag = 'S'",
                P("@supcust_no", supcustNo));
        }

        /// <summary>
        /// The payment ways (pay_flag '1' for stored value, '2' for points; acc_flag '1' when
        /// they earn points) that strWhere, a condition the POS writes, selects; all when empty.
        /// </summary>
        public DataTable GetPaymentInfo(string strWhere)
        {
            string sql = "SELECT pay_way, pay_name, pay_flag, acc_flag FROM t_bd_payment_info";
            if (!string.IsNullOrWhiteSpace(strWhere))
            {
                sql += " WHERE " + strWhere;
            }
            return Query(sql + " ORDER BY pay_way");
        }
    }
}
