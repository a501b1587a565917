using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using EVMETOR.ISHOP4.WEBSERVICE.Model.Vip;
using JalviNo.eShop.PosModel;

namespace EVMETOR.ISHOP4.WEBSERVICE
{
    /// <summary>
    /// Stored value (residual_amt) and points (acc_num) of member cards. Every change is one
    /// t_rm_vip_acclist row, by oper_type: '0' sale points, '1' recharge, '2' stored-value
    /// payment, '3' its refund, '4' special top-up, '5' points payment, '6' recharge bonus.
    /// Methods that return a balance return -1 when they refuse, with the reason in mess.
    /// </summary>
    public partial class PosServiceBll
    {
        /// <summary>
        /// Adds plus_amt to the balance of a usable card; the new balance.
        /// </summary>
        public decimal SavCardPlusAmtBySpecial(SavCardPlusAmtBySpecialDTO dto, ref string mess)
        {
            using (SqlConnection conn = Open())
            using (SqlTransaction tran = conn.BeginTransaction())
            {
                string refusal = CardRefusal(conn, tran, dto.card_id, false);
                if (refusal != null)
                {
                    mess = refusal;
                    return -1;
                }
                Execute(conn, tran, "UPDATE t_rm_vip_info SET residual_amt = ISNULL(residual_amt, 0) + @amt, com_flag = '0' WHERE card_id = @card_id",
                    P("@amt", dto.plus_amt), P("@card_id", dto.card_id));
                AddFlow(conn, tran, "4", "特殊加值", dto.card_id, dto.branch_no, dto.flow_no, dto.oper_id, dto.memo, savAmt: dto.plus_amt);
                decimal balance = Balance(conn, tran, dto.card_id);
                tran.Commit();
                return balance;
            }
        }

        /// <summary>
        /// Pays pay_amt of sale flow_no from the balance of a usable card, which must cover it;
        /// the new balance.
        /// </summary>
        public decimal SavCardAddAmtBySpecial(SavCardAddAmtBySpecialDTO dto, ref string mess)
        {
            using (SqlConnection conn = Open())
            using (SqlTransaction tran = conn.BeginTransaction())
            {
                string refusal = CardRefusal(conn, tran, dto.card_id, false);
                if (refusal != null)
                {
                    mess = refusal;
                    return -1;
                }
                int rows = Execute(conn, tran, @"UPDATE t_rm_vip_info SET residual_amt = ISNULL(residual_amt, 0) - @amt, com_flag = '0'
WHERE card_id = @card_id AND ISNULL(residual_amt, 0) >= @amt", P("@amt", dto.pay_amt), P("@card_id", dto.card_id));
                if (rows == 0)
                {
                    mess = "储值余额不足";
                    return -1;
                }
                AddFlow(conn, tran, "2", "会员消费", dto.card_id, dto.branch_no, dto.flow_no, dto.oper_id, dto.memo, savAmt: -dto.pay_amt);
                decimal balance = Balance(conn, tran, dto.card_id);
                tran.Commit();
                return balance;
            }
        }

        /// <summary>
        /// Gives ret_amt back to the card for its stored-value payment of sale flow_no; the
        /// refunds of a sale cannot exceed what the card paid for it. The new balance.
        /// </summary>
        public decimal SavCardRerutnAddAmtBySpecial(SavCardRerutnAddAmtBySpecialDTO dto, ref string mess)
        {
            using (SqlConnection conn = Open())
            using (SqlTransaction tran = conn.BeginTransaction())
            {
                // The update comes first: it locks the card, so refunds of one card run one by one.
                int rows = Execute(conn, tran, @"UPDATE t_rm_vip_info SET residual_amt = ISNULL(residual_amt, 0) + @amt, com_flag = '0'
WHERE card_id = @card_id AND ISNULL(pre_flag, '0') <> '1'", P("@amt", dto.ret_amt), P("@card_id", dto.card_id));
                if (rows == 0)
                {
                    mess = "卡号不存在";
                    return -1;
                }
                decimal paid = -Dec(Scalar(conn, tran, @"SELECT SUM(sav_amt) FROM t_rm_vip_acclist
WHERE card_id = @card_id AND flow_no = @flow_no AND oper_type IN ('2', '3')", P("@card_id", dto.card_id), P("@flow_no", dto.flow_no)));
                if (dto.ret_amt > paid)
                {
                    mess = "退款金额超过原消费金额";
                    return -1;
                }
                AddFlow(conn, tran, "3", "消费退款", dto.card_id, dto.branch_no, dto.flow_no, dto.oper_id, dto.memo, savAmt: dto.ret_amt);
                decimal balance = Balance(conn, tran, dto.card_id);
                tran.Commit();
                return balance;
            }
        }

        /// <summary>
        /// Whether the stored-value payments of sale flowNo (with memo desc, when given) come to
        /// payAmt.
        /// </summary>
        public bool CheckSavPay(string flowNo, string desc, decimal payAmt)
        {
            string sql = "SELECT SUM(sav_amt) FROM t_rm_vip_acclist WHERE flow_no = @flow_no AND oper_type = '2'";
            if (!string.IsNullOrEmpty(desc))
            {
                sql += " AND memo = @memo";
            }
            object paid = Scalar(sql, P("@flow_no", flowNo), P("@memo", desc));
            return paid != null && -Dec(paid) == payAmt;
        }

        /// <summary>
        /// Books the points acc_num that sale flow_no of sale_amount earned to the card (current
        /// and accumulated points); false when there is no such card. oper_date is the sale's
        /// time, e.g. "2024-05-01 10:30:00".
        /// </summary>
        public bool InsertVipAccList(string card_id, string card_no, string vip_type, string branch_no, string flow_no, decimal acc_num, string oper_id, string oper_date, decimal sale_amount, string memo)
        {
            using (SqlConnection conn = Open())
            using (SqlTransaction tran = conn.BeginTransaction())
            {
                int rows = Execute(conn, tran, @"UPDATE t_rm_vip_info SET acc_num = ISNULL(acc_num, 0) + @acc_num,
    total_acc_num = ISNULL(total_acc_num, 0) + @acc_num, com_flag = '0'
WHERE card_id = @card_id AND ISNULL(pre_flag, '0') <> '1'", P("@acc_num", acc_num), P("@card_id", card_id));
                if (rows == 0)
                {
                    return false;
                }
                Execute(conn, tran, @"INSERT INTO t_rm_vip_acclist (branch_no, flow_no, oper_type, ope_date, oper_des, card_id, card_no, vip_type, oper_id, acc_num, sale_amount, memo)
VALUES (@branch_no, @flow_no, '0', @ope_date, N'会员消费积分', @card_id, @card_no, @vip_type, @oper_id, @acc_num, @sale_amount, @memo)",
                    P("@branch_no", branch_no), P("@flow_no", flow_no), P("@ope_date", Convert.ToDateTime(oper_date, CultureInfo.InvariantCulture)),
                    P("@card_id", card_id), P("@card_no", card_no), P("@vip_type", vip_type), P("@oper_id", oper_id),
                    P("@acc_num", acc_num), P("@sale_amount", sale_amount), P("@memo", memo));
                tran.Commit();
                return true;
            }
        }

        /// <summary>
        /// The points a member earns with the current sale: its lines' sale_money (one) less the
        /// payments (two: pay_way, pay_amount) that earn none, at one point per vip_acc_amt
        /// (system value, default 1) of the rest, to 2 places and not below 0. A payment earns
        /// points when its t_bd_payment_info acc_flag is '1'; stored-value payments (pay_flag
        /// '1') earn them only with isStore.
        /// </summary>
        public decimal GetVipCurConsumeAcc(DataTable one, DataTable two, bool isStore)
        {
            Dictionary<string, DataRow> payments = new Dictionary<string, DataRow>();
            foreach (DataRow row in Query("SELECT pay_way, pay_flag, acc_flag FROM t_bd_payment_info").Rows)
            {
                payments[Convert.ToString(row["pay_way"])] = row;
            }
            decimal amount = 0;
            foreach (DataRow line in one.Rows)
            {
                amount += Dec(line["sale_money"]);
            }
            foreach (DataRow pay in two.Rows)
            {
                DataRow payment;
                bool earns = payments.TryGetValue(Convert.ToString(pay["pay_way"]), out payment)
                    && Convert.ToString(payment["acc_flag"]) == "1"
                    && (isStore || Convert.ToString(payment["pay_flag"]) != "1");
                if (!earns)
                {
                    amount -= Dec(pay["pay_amount"]);
                }
            }
            decimal perPoint = ParseDec(GetSystemValue("vip_acc_amt", "1"));
            return amount <= 0 || perPoint <= 0 ? 0m : Math.Round(amount / perPoint, 2);
        }

        /// <summary>
        /// Pays pay_amt of sale flow_no with pay_acc points of a usable card, which must have
        /// them.
        /// </summary>
        public WSResponse CreateSavePay(PosPayData data)
        {
            using (SqlConnection conn = Open())
            using (SqlTransaction tran = conn.BeginTransaction())
            {
                string refusal = CardRefusal(conn, tran, data.card_id, false);
                if (refusal != null)
                {
                    return new WSResponse { Success = false, Message = refusal };
                }
                int rows = Execute(conn, tran, @"UPDATE t_rm_vip_info SET acc_num = ISNULL(acc_num, 0) - @acc, com_flag = '0'
WHERE card_id = @card_id AND ISNULL(acc_num, 0) >= @acc", P("@acc", data.pay_acc), P("@card_id", data.card_id));
                if (rows == 0)
                {
                    return new WSResponse { Success = false, Message = "积分不足" };
                }
                AddFlow(conn, tran, "5", "积分抵现", data.card_id, data.branch_no, data.flow_no, data.oper_id, data.memo, accNum: -data.pay_acc, saleAmount: data.pay_amt);
                tran.Commit();
                return new WSResponse { Success = true, Message = "积分抵现成功" };
            }
        }

        /// <summary>
        /// Why the card cannot be used now, or null when it can: no such card (or a pre-made
        /// one), card_status not '0', vip_end_date past, or, with savingOnly, a type without
        /// stored value.
        /// </summary>
        private static string CardRefusal(SqlConnection conn, SqlTransaction tran, string cardId, bool savingOnly)
        {
            DataTable dt = Query(conn, tran, @"SELECT v.card_status, v.vip_end_date, t.saving_flag
FROM t_rm_vip_info v LEFT JOIN t_rm_vip_type t ON t.type_id = v.vip_type
WHERE v.card_id = @card_id AND ISNULL(v.pre_flag, '0') <> '1'", P("@card_id", cardId));
            if (dt.Rows.Count == 0)
            {
                return "卡号不存在";
            }
            DataRow card = dt.Rows[0];
            if (Convert.ToString(card["card_status"]) != "0")
            {
                return "卡已挂失或停用";
            }
            if (card["vip_end_date"] != DBNull.Value && (DateTime)card["vip_end_date"] < DateTime.Today)
            {
                return "卡已过期";
            }
            if (savingOnly && Convert.ToString(card["saving_flag"]) != "1")
            {
                return "非储值卡";
            }
            return null;
        }

        private static decimal Balance(SqlConnection conn, SqlTransaction tran, string cardId)
        {
            return Dec(Scalar(conn, tran, "SELECT residual_amt FROM t_rm_vip_info WHERE card_id = @card_id", P("@card_id", cardId)));
        }

        /// <summary>
        /// Writes one t_rm_vip_acclist row of the card, now, with its card_no and type.
        /// </summary>
        private static void AddFlow(SqlConnection conn, SqlTransaction tran, string operType, string operDes, string cardId, string branchNo, string flowNo, string operId, string memo,
            decimal savAmt = 0, decimal accNum = 0, decimal savCnt = 0, decimal saleAmount = 0, decimal realAmt = 0, string payWay = null)
        {
            Execute(conn, tran, @"INSERT INTO t_rm_vip_acclist (branch_no, flow_no, oper_type, ope_date, oper_des, card_id, card_no, vip_type, oper_id,
    acc_num, sale_amount, sav_amt, sav_cnt, real_amt, pay_way, memo)
SELECT @branch_no, @flow_no, @oper_type, GETDATE(), @oper_des, card_id, card_no, vip_type, @oper_id,
    @acc_num, @sale_amount, @sav_amt, @sav_cnt, @real_amt, @pay_way, @memo
FROM t_rm_vip_info WHERE card_id = @card_id",
                P("@branch_no", branchNo), P("@flow_no", flowNo), P("@oper_type", operType), P("@oper_des", operDes), P("@oper_id", operId),
                P("@acc_num", accNum), P("@sale_amount", saleAmount), P("@sav_amt", savAmt), P("@sav_cnt", savCnt), P("@real_amt", realAmt),
                P("@pay_way", payWay), P("@memo", memo), P("@card_id", cardId));
        }
    }
}
