using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ISHOP4.WEBSERVICE.Model.Vip;

namespace EVMETOR.ISHOP4.WEBSERVICE
{
    /// <summary>
    /// Recharges of stored-value cards and their bonus rules (t_rm_vip_recharge_rule). The rule
    /// of a recharge is the one in force today, for the branch (a rule's branch_no is a prefix of
    /// it; empty for every branch) and the card's type (empty for every type), with the highest
    /// min_amt the amount reaches. It gives send_amt of stored value, send_cnt uses and points:
    /// send_acc, or with acc_type '1' send_acc per unit recharged.
    /// </summary>
    public partial class PosServiceBll
    {
        /// <summary>
        /// Recharges save_amt to the card, with the bonus of its rule; message tells the result
        /// and the bonus.
        /// </summary>
        public bool SaveMoney(SavCardAddAmtDTO dto, string operId, ref string message)
        {
            string vipType = Convert.ToString(Scalar("SELECT vip_type FROM t_rm_vip_info WHERE card_id = @card_id", P("@card_id", dto.card_id)));
            DataRow rule = FindRechargeRule(dto.save_amt, dto.branch_no, vipType, null);
            string mktMessage = string.Empty;
            bool done = SaveMoney(new VipDTO { card_id = dto.card_id }, dto.save_amt, dto.save_amt, dto.pay_way, RuleAcc(rule, dto.save_amt),
                dto.branch_no, operId, ref mktMessage, ref message, rule == null ? 0 : Dec(rule["send_cnt"]), rule == null ? 0 : Dec(rule["send_amt"]));
            if (mktMessage.Length > 0)
            {
                message += "," + mktMessage;
            }
            return done;
        }

        /// <summary>
        /// Recharges saveMoney, paid as realAmt with payType, to a usable stored-value card, and
        /// gives it the bonus sendAmt (stored value), sendAcc (points) and sendCnt (uses).
        /// message tells the result and the new balance, mktMessage the bonus ("" without one);
        /// false, with the reason in message, when the card cannot take it.
        /// </summary>
        public bool SaveMoney(VipDTO vip, decimal saveMoney, decimal realAmt, string payType, decimal sendAcc, string branchNo, string operId,
            ref string mktMessage, ref string message, decimal sendCnt, decimal sendAmt)
        {
            using (SqlConnection conn = Open())
            using (SqlTransaction tran = conn.BeginTransaction())
            {
                string refusal = CardRefusal(conn, tran, vip.card_id, true);
                if (refusal != null)
                {
                    message = refusal;
                    return false;
                }
                Execute(conn, tran, @"UPDATE t_rm_vip_info SET residual_amt = ISNULL(residual_amt, 0) + @save_amt + @send_amt,
    residual_cnt = ISNULL(residual_cnt, 0) + @send_cnt, acc_num = ISNULL(acc_num, 0) + @send_acc,
    total_acc_num = ISNULL(total_acc_num, 0) + @send_acc, com_flag = '0'
WHERE card_id = @card_id", P("@save_amt", saveMoney), P("@send_amt", sendAmt), P("@send_cnt", sendCnt), P("@send_acc", sendAcc), P("@card_id", vip.card_id));
                AddFlow(conn, tran, "1", "会员充值", vip.card_id, branchNo, null, operId, null, savAmt: saveMoney, realAmt: realAmt, payWay: payType);
                List<string> bonus = new List<string>();
                if (sendAmt != 0)
                {
                    bonus.Add("赠送金额" + sendAmt.ToString("0.##"));
                }
                if (sendAcc != 0)
                {
                    bonus.Add("赠送积分" + sendAcc.ToString("0.##"));
                }
                if (sendCnt != 0)
                {
                    bonus.Add("赠送次数" + sendCnt.ToString("0.##"));
                }
                if (bonus.Count > 0)
                {
                    AddFlow(conn, tran, "6", "充值赠送", vip.card_id, branchNo, null, operId, null, savAmt: sendAmt, accNum: sendAcc, savCnt: sendCnt);
                }
                message = "充值成功,余额:" + Balance(conn, tran, vip.card_id).ToString("0.00");
                mktMessage = string.Join(",", bonus);
                tran.Commit();
                return true;
            }
        }

        /// <summary>
        /// The stored value that a recharge of storeMoney at branchNo gives the card as a bonus
        /// (cardType, or the card's own type when empty); 0 without a rule.
        /// </summary>
        public decimal GetSendAmt(decimal storeMoney, string branchNo, string cardId, string cardType)
        {
            if (string.IsNullOrEmpty(cardType))
            {
                cardType = Convert.ToString(Scalar("SELECT vip_type FROM t_rm_vip_info WHERE card_id = @card_id", P("@card_id", cardId)));
            }
            DataRow rule = FindRechargeRule(storeMoney, branchNo, cardType, null);
            return rule == null ? 0m : Dec(rule["send_amt"]);
        }

        /// <summary>
        /// The bonus points of the rule that gave a recharge of rechargeAmt at branchNo the bonus
        /// sendAmt (GetSendAmt); 0 without one.
        /// </summary>
        public decimal GetRechargeSentAcc(decimal rechargeAmt, decimal sendAmt, string branchNo)
        {
            return RuleAcc(FindRechargeRule(rechargeAmt, branchNo, null, sendAmt), rechargeAmt);
        }

        /// <summary>
        /// The acc_type of that rule: 0 fixed points, 1 points per unit recharged.
        /// </summary>
        public decimal GetRechargeSentAccType(decimal rechargeAmt, decimal sendAmt, string branchNo)
        {
            DataRow rule = FindRechargeRule(rechargeAmt, branchNo, null, sendAmt);
            return rule == null ? 0m : ParseDec(Convert.ToString(rule["acc_type"]));
        }

        /// <summary>
        /// The uses that rule gives (send_cnt); 0 without one.
        /// </summary>
        public decimal GetRechargeSendCnt(decimal rechargeAmt, decimal sendAmt, string branchNo)
        {
            DataRow rule = FindRechargeRule(rechargeAmt, branchNo, null, sendAmt);
            return rule == null ? 0m : Dec(rule["send_cnt"]);
        }

        private static decimal RuleAcc(DataRow rule, decimal rechargeAmt)
        {
            if (rule == null)
            {
                return 0m;
            }
            decimal acc = Dec(rule["send_acc"]);
            return Convert.ToString(rule["acc_type"]) == "1" ? Math.Round(acc * rechargeAmt, 2) : acc;
        }

        /// <summary>
        /// The rule of a recharge (see the class); vipType null takes rules of any type, sendAmt
        /// given takes only rules with that bonus. Null when none applies.
        /// </summary>
        private static DataRow FindRechargeRule(decimal amount, string branchNo, string vipType, decimal? sendAmt)
        {
            StringBuilder sql = new StringBuilder(@"SELECT TOP 1 send_amt, send_acc, acc_type, send_cnt FROM t_rm_vip_recharge_rule
WHERE min_amt <= @amount AND (ISNULL(branch_no, '') = '' OR @branch_no LIKE branch_no + '%')
    AND (begin_date IS NULL OR begin_date <= @today) AND (end_date IS NULL OR end_date >= @today)");
            if (vipType != null)
            {
                sql.Append(" AND (ISNULL(vip_type, '') = '' OR vip_type = @vip_type)");
            }
            if (sendAmt != null)
            {
                sql.Append(" AND send_amt = @send_amt");
            }
            sql.Append(" ORDER BY min_amt DESC");
            DataTable dt = Query(sql.ToString(), P("@amount", amount), P("@branch_no", branchNo ?? string.Empty), P("@today", DateTime.Today),
                P("@vip_type", vipType), P("@send_amt", sendAmt));
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }
    }
}
