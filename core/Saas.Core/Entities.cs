// Part of the maker's SaaS core (not in this repository), written here: approval, push and source-bill types.
using Abp.Domain.Entities;
using Abp.Domain.Entities.Auditing;
using Saas.Auditing;

namespace Saas.Auditing
{
    /// <summary>
    /// Stored as an integer; the example tables keep it in an INTEGER State column, where Approved
    /// is 1.
    /// </summary>
    public enum ApproveState
    {
        NotApproved = 0,
        Approved = 1
    }

    public interface IApproved
    {
        ApproveState State { get; set; }
    }
}

namespace Saas.Domain.Entities.Auditing
{
    public class ApproveEntity<TPrimaryKey> : Entity<TPrimaryKey>, IApproved
    {
        public virtual ApproveState State { get; set; }
    }

    public class FullApproveEntity<TPrimaryKey> : FullAuditedEntity<TPrimaryKey>, IApproved
    {
        public virtual ApproveState State { get; set; }
    }
}

namespace Saas.Share
{
    /// <summary>
    /// 保存后推送到单据森林的单据
    /// </summary>
    public interface IPushLink
    {
        int Id { get; }

        /// <summary>
        /// The example host returns its short Type code here, e.g. "PO".
        /// </summary>
        string BillType();
    }
}

namespace Saas.Dapper.Entities
{
    public interface IHasFSourceId
    {
        int FSourceId { get; set; }
    }

    public interface IHasFSourceName
    {
        string FSourceName { get; set; }
    }

    /// <summary>
    /// The source id and source name a bill carries when it is made from another bill. The example
    /// sets FSourceName to the source's bill name, e.g. PurchaseOrder.
    /// </summary>
    public interface IMayHavePush : IHasFSourceId, IHasFSourceName
    {
        int Id { get; }
    }
}
