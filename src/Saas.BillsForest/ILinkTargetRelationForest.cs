using Saas.BillsForest.Domain;
using Saas.BillsForest.Repositories;
using Saas.BillsForest.Share;
using Saas.BillsForest.Share.Dto;
using System.Threading.Tasks;

namespace Saas.BillsForest
{
    /// <summary>
    /// Adds writes on top of the read queries. PushLinkTargetAsync requires the source bill to be
    /// approved unless mustSourceApprove is passed as false. PushLinkAsync returns a T after the
    /// add or update.
    /// </summary>
    public interface ILinkTargetRelationForest : IBillRelationForest
    {
        /// <summary>
        /// 添加或更新
        /// </summary>
        /// <param name="entity"></param>
        Task<T> PushLinkAsync<T>(T entity) where T : class;

        /// <summary>
        /// 移除链接信息
        /// </summary>
        /// <param name="entity"></param>
        Task RemoveLinkAsync<T>(T entity) where T : class;

        /// <summary>
        /// 直接移除相关联的链接信息
        /// </summary>
        /// <param name="billId"></param>
        /// <param name="billName"></param>
        /// <returns></returns>
        Task RemoveLinkTargetAsync(string billId, string billName);

        /// <summary>
        /// 推送关联关系
        /// </summary>
        /// <param name="billLinkNodeDto"></param>
        /// <param name="mustSourceApprove">上级单据必须审核为true</param>
        /// <returns></returns>
        Task PushLinkTargetAsync(BillLinkNodeDto billLinkNodeDto, bool mustSourceApprove = true);
    }
}
