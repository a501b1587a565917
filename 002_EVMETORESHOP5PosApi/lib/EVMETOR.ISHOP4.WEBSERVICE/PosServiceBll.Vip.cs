using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ISHOP4.WEBSERVICE
{
    /// <summary>
    /// Member cards (t_rm_vip_info) and member types (t_rm_vip_type). A card is usable when its
    /// card_status is '0' and its vip_end_date, if any, is not past; pre-made cards (pre_flag
    /// '1', not yet sold) are no member's card. com_flag '1' marks a card the POS has downloaded;
    /// every change of a card sets it back to '0'.
    /// </summary>
    public partial class PosServiceBll
    {
        private const string CardSelect = @"SELECT v.card_id, v.card_no, v.vip_name, v.vip_type, t.type_name, t.saving_flag, v.branch_no, v.mobile,
    v.card_status, ISNULL(v.pre_flag, '0') AS pre_flag, v.vip_end_date, ISNULL(v.residual_amt, 0) AS residual_amt,
    ISNULL(v.residual_cnt, 0) AS residual_cnt, ISNULL(v.acc_num, 0) AS acc_num, ISNULL(v.total_acc_num, 0) AS total_acc_num,
    ISNULL(v.com_flag, '0') AS com_flag
FROM t_rm_vip_info v LEFT JOIN t_rm_vip_type t ON t.type_id = v.vip_type";

        /// <summary>
        /// The card cardId, whatever its state, with the discount it gets (column discount, see
        /// GetVipTypeDiscountByCardNo). vipFlag 1 asks for a stored-value card; with
        /// isManageByArea the card's type must be for every area ('ALL') or for the area of
        /// branchNo. No row when there is no such card.
        /// </summary>
        public DataTable GetSingleAllVipCard(string cardId, bool isManageByArea, int vipFlag, string vipAccDctType, string branchNo)
        {
            return GetCard(cardId, false, false, isManageByArea, vipFlag, vipAccDctType, branchNo);
        }

        /// <summary>
        /// As GetSingleAllVipCard, for a usable card only.
        /// </summary>
        public DataTable GetSingleVipCard(string cardId, bool isManageByArea, int vipFlag, string vipAccDctType, string branchNo)
        {
            return GetCard(cardId, false, true, isManageByArea, vipFlag, vipAccDctType, branchNo);
        }

        /// <summary>
        /// As GetSingleAllVipCard; with cardNo, cardId is the card's card_no.
        /// </summary>
        public DataTable GetSingleAllVipCardOther(string cardId, bool isManageByArea, int vipFlag, string vipAccDctType, string branchNo, bool cardNo)
        {
            return GetCard(cardId, cardNo, false, isManageByArea, vipFlag, vipAccDctType, branchNo);
        }

        /// <summary>
        /// As GetSingleVipCard for any kind of card; with cardNo, cardId is the card's card_no.
        /// </summary>
        public DataTable GetSingleVipCardOther(string cardId, bool isManageByArea, string vipAccDctType, string branchNo, bool cardNo)
        {
            return GetCard(cardId, cardNo, true, isManageByArea, 0, vipAccDctType, branchNo);
        }

        private DataTable GetCard(string card, bool byCardNo, bool usableOnly, bool isManageByArea, int vipFlag, string vipAccDctType, string branchNo)
        {
            StringBuilder sql = new StringBuilder(CardSelect);
            sql.Append(byCardNo ? " WHERE v.card_no = @card" : " WHERE v.card_id = @card");
            sql.Append(" AND ISNULL(v.pre_flag, '0') <> '1'");
            if (usableOnly)
            {
                sql.Append(" AND v.card_status = '0' AND (v.vip_end_date IS NULL OR v.vip_end_date >= @today)");
            }
            if (vipFlag == 1)
            {
                sql.Append(" AND t.saving_flag = '1'");
            }
            if (isManageByArea)
            {
                sql.Append(@" AND (ISNULL(t.branch_clsno, 'ALL') = 'ALL'
    OR EXISTS (SELECT 1 FROM t_bd_branch_info b WHERE b.branch_no = @branch_no AND b.branch_clsno LIKE t.branch_clsno + '%'))");
            }
            DataTable dt = Query(sql.ToString(), P("@card", card), P("@today", DateTime.Today), P("@branch_no", branchNo));
            dt.Columns.Add("discount", typeof(decimal));
            foreach (DataRow row in dt.Rows)
            {
                row["discount"] = GetDiscount(Convert.ToString(row["vip_type"]), Dec(row["acc_num"]), Dec(row["total_acc_num"]), vipAccDctType);
            }
            return dt;
        }

        /// <summary>
        /// Every member type.
        /// </summary>
        public DataTable GetVipType()
        {
            return Query("SELECT type_id, type_name, saving_flag, discount, branch_clsno, memo FROM t_rm_vip_type ORDER BY type_id");
        }

        /// <summary>
        /// The cards (isPreCard: the pre-made ones) of type cardType with com_flag comFlag, card
        /// numbers from minId to maxId, and keyWord in the card number, card_no, name or mobile;
        /// an empty condition takes every card.
        /// </summary>
        public DataTable GetVipInfoByType(string cardType, string comFlag, string maxId, string minId, string keyWord, bool isPreCard)
        {
            StringBuilder sql = new StringBuilder(CardSelect + " WHERE ISNULL(v.pre_flag, '0') = @pre_flag");
            List<SqlParameter> parameters = new List<SqlParameter> { P("@pre_flag", isPreCard ? "1" : "0") };
            if (!string.IsNullOrEmpty(cardType))
            {
                sql.Append(" AND v.vip_type = @vip_type");
                parameters.Add(P("@vip_type", cardType));
            }
            if (!string.IsNullOrEmpty(comFlag))
            {
                sql.Append(" AND ISNULL(v.com_flag, '0') = @com_flag");
                parameters.Add(P("@com_flag", comFlag));
            }
            if (!string.IsNullOrEmpty(minId))
            {
                sql.Append(" AND v.card_id >= @min_id");
                parameters.Add(P("@min_id", minId));
            }
            if (!string.IsNullOrEmpty(maxId))
            {
                sql.Append(" AND v.card_id <= @max_id");
                parameters.Add(P("@max_id", maxId));
            }
            if (!string.IsNullOrEmpty(keyWord))
            {
                sql.Append(" AND (v.card_id LIKE @key OR v.card_no LIKE @key OR v.vip_name LIKE @key OR v.mobile LIKE @key)");
                parameters.Add(P("@key", "%" + keyWord + "%"));
            }
            sql.Append(" ORDER BY v.card_id");
            return Query(sql.ToString(), parameters.ToArray());
        }

        /// <summary>
        /// The card cardId, whatever its state.
        /// </summary>
        public DataTable GetVipInfoByCardID(string cardId)
        {
            return Query(CardSelect + " WHERE v.card_id = @card_id", P("@card_id", cardId));
        }

        /// <summary>
        /// The cards whose card_no is cardNo, whatever their state.
        /// </summary>
        public DataTable GetVipInfoByCardNoByTools(string cardNo)
        {
            return Query(CardSelect + " WHERE v.card_no = @card_no ORDER BY v.card_id", P("@card_no", cardNo));
        }

        /// <summary>
        /// One row (type_id, discount): the discount rate of member type cardType. vipAccDctType
        /// '1' grades it by the current points nowAccNum, '2' by the accumulated points accNum:
        /// the type's level (t_rm_vip_type_discount) with the highest acc_num the points reach.
        /// Otherwise, or below the first level, the type's own discount; 1 when it has none.
        /// </summary>
        public DataTable GetVipTypeDiscountByCardNo(string cardType, string nowAccNum, string accNum, string vipAccDctType)
        {
            DataTable dt = new DataTable("GetVipTypeDiscountByCardNo");
            dt.Columns.Add("type_id", typeof(string));
            dt.Columns.Add("discount", typeof(decimal));
            dt.Rows.Add(cardType, GetDiscount(cardType, ParseDec(nowAccNum), ParseDec(accNum), vipAccDctType));
            return dt;
        }

        private decimal GetDiscount(string vipType, decimal nowAccNum, decimal accNum, string vipAccDctType)
        {
            object discount = null;
            if (vipAccDctType == "1" || vipAccDctType == "2")
            {
                discount = Scalar(@"SELECT TOP 1 discount FROM t_rm_vip_type_discount
WHERE type_id = @type_id AND acc_num <= @acc_num ORDER BY acc_num DESC",
                    P("@type_id", vipType), P("@acc_num", vipAccDctType == "1" ? nowAccNum : accNum));
            }
            if (discount == null)
            {
                discount = Scalar("SELECT discount FROM t_rm_vip_type WHERE type_id = @type_id", P("@type_id", vipType));
            }
            return discount == null ? 1m : Convert.ToDecimal(discount);
        }

        /// <summary>
        /// The com_flag of the card (isPreCard: of the pre-made card) cardId: '1' downloaded,
        /// '0' not; "" when there is no such card.
        /// </summary>
        public string GetOneVipComflag(string cardId, bool isPreCard)
        {
            return Convert.ToString(Scalar("SELECT ISNULL(com_flag, '0') FROM t_rm_vip_info WHERE card_id = @card_id AND ISNULL(pre_flag, '0') = @pre_flag",
                P("@card_id", cardId), P("@pre_flag", isPreCard ? "1" : "0")));
        }

        /// <summary>
        /// Marks the card (isPreCard: the pre-made card) cardId as downloaded; false when there
        /// is no such card.
        /// </summary>
        public bool UpdateComFlag(string cardId, bool isPreCard)
        {
            return Execute("UPDATE t_rm_vip_info SET com_flag = '1' WHERE card_id = @card_id AND ISNULL(pre_flag, '0') = @pre_flag",
                P("@card_id", cardId), P("@pre_flag", isPreCard ? "1" : "0")) > 0;
        }
    }
}
