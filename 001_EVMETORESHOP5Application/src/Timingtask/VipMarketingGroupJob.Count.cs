/*
 * Rewrites the membership of one marketing group from a fetched list. It deletes every row of the
 * group, inserts one row per card, then stores the count on the master row whose flow_id is the
 * group number. All three statements run on the job's _repository inside one transaction, so if
 * any of them fails, the old members and count stay.
 */
using EVMETOR.ESHOP5.Application.Vip;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    public partial class VipMarketingGroupJob
    {
        /// <summary>
        /// Replaces the group's members with the fetched ones and stores their count on the group,
        /// in one transaction. Exceptions reach the caller.
        /// </summary>
        private void UpdateVipCount(int groupNo, List<VipMarketingGroupVipsFetchResponse> vips)
        {
            using (var trans = _repository.Database.BeginTransaction())
            {
                _repository.Database.ExecuteSqlCommand("DELETE FROM t_vip_marketing_group_vip WHERE group_no = @group_no", new SqlParameter("@group_no", groupNo));
                foreach (var vip in vips)
                {
                    // One INSERT per card: a card_id listed twice is inserted twice and counted
                    // twice, unless the table rejects the duplicate, which rolls everything back.
                    _repository.Database.ExecuteSqlCommand("INSERT INTO t_vip_marketing_group_vip (group_no, card_id) VALUES (@group_no, @card_id)", new SqlParameter("@group_no", groupNo), new SqlParameter("@card_id", vip.card_id));
                }
                // vip_count is the size of the fetched list: 120 cards give 120, and an empty list
                // clears the group and sets 0.
                _repository.Database.ExecuteSqlCommand("UPDATE t_vip_marketing_group_master SET vip_count = @vip_count WHERE flow_id = @group_no", new SqlParameter("@vip_count", vips.Count), new SqlParameter("@group_no", groupNo));
                // Without this commit, disposing the transaction rolls back the delete and the
                // inserts.
                trans.Commit();
            }
        }
    }
}
