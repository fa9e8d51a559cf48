using Saas.Domain.Entities.Auditing;

namespace Saas.BillsForest.Share
{
    /// <summary>
    /// 单据审核
    /// </summary>
    public class BillApproved : ApproveEntity<int>, IBillApproved
    {

    }
}
