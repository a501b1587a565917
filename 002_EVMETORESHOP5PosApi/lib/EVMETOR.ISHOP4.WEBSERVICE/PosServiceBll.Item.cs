using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ISHOP4.WEBSERVICE.Model;

namespace EVMETOR.ISHOP4.WEBSERVICE
{
    /// <summary>
    /// Items (t_bd_item_info) as the POS enters them, their numbers and mnemonic codes.
    /// </summary>
    public partial class PosServiceBll
    {
        /// <summary>
        /// GB2312 codes of the first characters of each pinyin initial, and the initials. Level-1
        /// characters (B0A1 to D7F9) are ordered by pinyin.
        /// </summary>
        private static readonly int[] PinyinStarts = { 0xB0A1, 0xB0C5, 0xB2C1, 0xB4EE, 0xB6EA, 0xB7A2, 0xB8C1, 0xB9FE, 0xBBF7, 0xBFA6, 0xC0AC, 0xC2E8,
            0xC4C3, 0xC5B6, 0xC5BE, 0xC6DA, 0xC8BB, 0xC8F6, 0xCBFA, 0xCDDA, 0xCEF4, 0xD1B9, 0xD4D1, 0xD7FA };
        private const string PinyinInitials = "ABCDEFGHJKLMNOPQRSTWXYZ";

        public bool ExistItemNo(string itemNo)
        {
            return Scalar("SELECT 1 FROM t_bd_item_info WHERE item_no = @item_no", P("@item_no", itemNo)) != null;
        }

        public bool ExistItemName(string itemName)
        {
            return Scalar("SELECT 1 FROM t_bd_item_info WHERE item_name = @item_name", P("@item_name", itemName)) != null;
        }

        /// <summary>
        /// Whether barCode is taken: an item's barcode or item number, which the POS both scans.
        /// </summary>
        public bool ExistBarCode(string barCode)
        {
            return Scalar("SELECT 1 FROM t_bd_item_info WHERE barcode = @code OR item_no = @code", P("@code", barCode)) != null;
        }

        /// <summary>
        /// Adds the item, built today; its mnemonic code is made from its name when not given.
        /// False when the item number is taken.
        /// </summary>
        public bool InsertItem(ItemInfoFSDto entity)
        {
            if (ExistItemNo(entity.item_no))
            {
                return false;
            }
            Execute(@"INSERT INTO t_bd_item_info (item_no, item_subno, barcode, item_name, item_zjm, item_clsno, item_brand, main_supcust, unit_no,
    item_size, year_no, season_no, price, sale_price, vip_price, color_group, size_group, mater_no, lining_no, build_date)
VALUES (@item_no, @item_subno, @barcode, @item_name, @item_zjm, @item_clsno, @item_brand, @main_supcust, @unit_no,
    @item_size, @year_no, @season_no, @price, @sale_price, @vip_price, @color_group, @size_group, @mater_no, @lining_no, @build_date)",
                ItemParameters(entity, P("@build_date", DateTime.Today.ToString("yyyy-MM-dd"))));
            return true;
        }

        /// <summary>
        /// Saves the item's fields (the mnemonic code as in InsertItem); false when there is no
        /// such item.
        /// </summary>
        public bool UpdateItem(ItemInfoFSDto entity)
        {
            return Execute(@"UPDATE t_bd_item_info SET item_subno = @item_subno, barcode = @barcode, item_name = @item_name, item_zjm = @item_zjm,
    item_clsno = @item_clsno, item_brand = @item_brand, main_supcust = @main_supcust, unit_no = @unit_no, item_size = @item_size,
    year_no = @year_no, season_no = @season_no, price = @price, sale_price = @sale_price, vip_price = @vip_price,
    color_group = @color_group, size_group = @size_group, mater_no = @mater_no, lining_no = @lining_no
WHERE item_no = @item_no", ItemParameters(entity)) > 0;
        }

        private SqlParameter[] ItemParameters(ItemInfoFSDto e, params SqlParameter[] more)
        {
            string zjm = string.IsNullOrEmpty(e.item_zjm) ? getZJMCode(e.item_name) : e.item_zjm;
            return new[]
            {
                P("@item_no", e.item_no), P("@item_subno", e.item_subno), P("@barcode", e.barcode), P("@item_name", e.item_name), P("@item_zjm", zjm),
                P("@item_clsno", e.item_clsno), P("@item_brand", e.item_brand), P("@main_supcust", e.main_supcust), P("@unit_no", e.unit_no),
                P("@item_size", e.item_size), P("@year_no", e.year_no), P("@season_no", e.season_no), P("@price", e.price),
                P("@sale_price", e.sale_price), P("@vip_price", e.vip_price), P("@color_group", e.color_group), P("@size_group", e.size_group),
                P("@mater_no", e.mater_no), P("@lining_no", e.lining_no)
            }.Concat(more).ToArray();
        }

        /// <summary>
        /// AutoItemNo without a supplier number, continuing after the highest number.
        /// </summary>
        public string AutoItemNo(string supSet, string clsNo, string autoFlg)
        {
            return AutoItemNo(supSet, clsNo, autoFlg, string.Empty, string.Empty);
        }

        /// <summary>
        /// A free item number: a prefix and a 4-digit serial. The prefix is the item class clsNo
        /// when autoFlg is "1", followed by the supplier number supNo when supSet is "1". The
        /// serial follows the highest one in use with that prefix, or with newAutoFunc "1" is the
        /// lowest one free; "" when all are taken.
        /// </summary>
        public string AutoItemNo(string supSet, string clsNo, string autoFlg, string supNo, string newAutoFunc)
        {
            string prefix = (autoFlg == "1" ? clsNo ?? string.Empty : string.Empty) + (supSet == "1" ? supNo ?? string.Empty : string.Empty);
            HashSet<int> used = UsedSerials(prefix, 4);
            int serial = newAutoFunc == "1"
                ? Enumerable.Range(1, 9999).FirstOrDefault(n => !used.Contains(n))
                : (used.Count == 0 ? 1 : used.Max() + 1);
            return serial < 1 || serial > 9999 ? string.Empty : prefix + serial.ToString("D4");
        }

        /// <summary>
        /// The next number for a weighed item: weighed items have 5-digit numbers, which the
        /// scales print in their barcodes. The one after the highest in use; "" after 99999.
        /// </summary>
        public string AutoWeightNoCustomApp()
        {
            HashSet<int> used = UsedSerials(string.Empty, 5);
            int serial = used.Count == 0 ? 1 : used.Max() + 1;
            return serial > 99999 ? string.Empty : serial.ToString("D5");
        }

        /// <summary>
        /// The serials in use among the item numbers that are prefix and digits digits.
        /// </summary>
        private static HashSet<int> UsedSerials(string prefix, int digits)
        {
            DataTable dt = Query("SELECT item_no FROM t_bd_item_info WHERE item_no LIKE @prefix AND LEN(item_no) = @len",
                P("@prefix", prefix + "%"), P("@len", prefix.Length + digits));
            HashSet<int> used = new HashSet<int>();
            foreach (DataRow row in dt.Rows)
            {
                string serial = Convert.ToString(row["item_no"]).Substring(prefix.Length);
                if (serial.All(char.IsDigit))
                {
                    used.Add(int.Parse(serial));
                }
            }
            return used;
        }

        /// <summary>
        /// The mnemonic code of strChar: the pinyin initial of each level-1 Chinese character,
        /// letters upper-cased and digits as they are; other characters are left out.
        /// </summary>
        public string getZJMCode(string strChar)
        {
            StringBuilder code = new StringBuilder();
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            foreach (char c in strChar ?? string.Empty)
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c))
                    {
                        code.Append(char.ToUpperInvariant(c));
                    }
                    continue;
                }
                byte[] bytes = gb2312.GetBytes(c.ToString());
                if (bytes.Length != 2)
                {
                    continue;
                }
                int value = bytes[0] << 8 | bytes[1];
                for (int i = 0; i < PinyinInitials.Length; i++)
                {
                    if (value >= PinyinStarts[i] && value < PinyinStarts[i + 1])
                    {
                        code.Append(PinyinInitials[i]);
                        break;
                    }
                }
            }
            return code.ToString();
        }
    }
}
