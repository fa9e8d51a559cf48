/*
 * Approval-tracked entity with an int key that adds the bill's date and number; it serves as the
 * loaded form of one bill.
 */
using Saas.Domain.Entities.Auditing;
using System;

namespace Saas.BillsForest.Share
{
    public class BillFullApproveWithBillNo : FullApproveEntity<int>
    {
        /// <summary>
        /// 单据日期
        /// </summary>
        public virtual DateTime BillDate { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public virtual string BillNo { get; set; }

    }
}
